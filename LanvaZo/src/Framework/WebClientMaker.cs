/*
 * Sends form-encoded POST requests with WebClient and reports each one through a success or a
 * failure callback. A fresh RequestState per request records which callback has run. This stops
 * the completion handler and, in the timeout variant, a dispatcher timer from both reporting
 * failure. When the provider reports no connection, the failure callback runs at once and no
 * request is made. Both methods replace NetworkStatusProvider on every call, so a value set from
 * outside is not used.
 */
using System;
using System.Net;
using System.Windows;

namespace LanvaZo.Framework
{
    public class WebClientMaker : IWebClientMaker
    {
        public INetworkStatusProvider NetworkStatusProvider { get; set; }

        /// <summary>
        /// The timer fires once, after timeout. If the client is still busy and no callback has
        /// run, it marks failure before calling CancelAsync. That way the completion handler's
        /// failure paths skip OnTimeoutOrTechFail afterwards.
        /// </summary>
        public void StartWithPostAndTimeout(string requestUri, TimeSpan timeout, Action<UploadStringCompletedEventArgs> onCompleted, Action OnTimeoutOrTechFail, string PostStr)
        {
            NetworkStatusProvider = new NetworkStatusProvider();

            // Skip the following requests if there is no connection. 
            // This will enable the UI feedback thread to invoke OnTimeoutOrTechFail much faster.
            if (!NetworkStatusProvider.IsConnected)
            {
                OnTimeoutOrTechFail();
                return;
            }

            var requestState = new RequestState();

            var uri = new Uri(requestUri);

            var webClient = new WebClient();
            webClient.UploadStringCompleted += (sender, e) =>
            {
                try
                {
                    // onCompleted runs before WasCompletedInvoked is set. If onCompleted throws,
                    // the catch sees no recorded callback and calls the failure callback as well.
                    if (e.Error == null)
                    {
                        onCompleted(e);
                        requestState.WasCompletedInvoked = true;
                    }
                    else
                    {
                        // The guard skips the failure callback when the timer has already reported
                        // a timeout.
                        if (!requestState.WasFailureOrCompleteInvoked) OnTimeoutOrTechFail();

                        requestState.WasFailureInvoked = true;
                    }
                }
                catch (Exception)
                {
                    if (!requestState.WasFailureOrCompleteInvoked) OnTimeoutOrTechFail();

                    requestState.WasFailureInvoked = true;
                }
            };
            // PostStr is sent as given, so it must already be in key=value&key=value form.
            webClient.Headers[HttpRequestHeader.ContentType] = @"application/x-www-form-urlencoded";
            webClient.UploadStringAsync(uri, "POST", PostStr);
            DispatcherTimerHelper.On(timeout,
                                      () =>
                                      {
                                          if (webClient.IsBusy && !requestState.WasFailureOrCompleteInvoked)
                                          {
                                              requestState.WasFailureInvoked = true;
                                              webClient.CancelAsync();

                                              OnTimeoutOrTechFail();
                                          }
                                      });
        }

        /// <summary>
        /// Same flow as StartWithPostAndTimeout but without the timer, so a request that never
        /// completes calls neither callback.
        /// </summary>
        public void StartWithPost(string requestUri, Action<UploadStringCompletedEventArgs> onCompleted, Action OnTechFail, string PostStr)
        {
            NetworkStatusProvider = new NetworkStatusProvider();

            // Skip the following requests if there is no connection. 
            // This will enable the UI feedback thread to invoke OnTimeoutOrTechFail much faster.
            if (!NetworkStatusProvider.IsConnected)
            {
                OnTechFail();
                return;
            }

            var requestState = new RequestState();

            var uri = new Uri(requestUri);

            var webClient = new WebClient();

            webClient.UploadStringCompleted += (sender, e) =>
            {
                try
                {
                    if (e.Error == null)
                    {
                        onCompleted(e);
                        requestState.WasCompletedInvoked = true;
                    }
                    else
                    {
                        if (!requestState.WasFailureOrCompleteInvoked) OnTechFail();

                        requestState.WasFailureInvoked = true;
                    }
                }
                catch (Exception)
                {
                    if (!requestState.WasFailureOrCompleteInvoked) OnTechFail();

                    requestState.WasFailureInvoked = true;
                }
            };

            webClient.Headers[HttpRequestHeader.ContentType] = @"application/x-www-form-urlencoded";
            webClient.UploadStringAsync(uri, "POST", PostStr);
        }
    }

    /// <summary>
    /// Per-request flags shared by the completion handler and the timeout callback. Nothing clears
    /// the flags, so WasFailureOrCompleteInvoked stays true once either is set.
    /// </summary>
    public class RequestState
    {
        public bool WasFailureOrCompleteInvoked
        {
            get { return WasCompletedInvoked || WasFailureInvoked; }
        }

        public bool WasFailureInvoked { get; set; }

        public bool WasCompletedInvoked { get; set; }
    }
}
