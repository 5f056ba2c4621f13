/*
 * Sends a form-encoded POST asynchronously and reports the outcome through one of two callbacks.
 * On success the response stream goes to onCompleted; a parameterless failure callback covers no
 * connection, write errors, missing or unreadable responses and timeouts. The request stream is
 * written in the BeginGetRequestStream callback, which then chains BeginGetResponse. Meanwhile a
 * timer scheduled through DispatcherTimerHelper.On aborts the request if nothing has been reported
 * by then. These three callbacks share one RequestState object, and each path checks it before
 * calling back so that a later path stays silent.
 */
namespace LanvaZo.Framework.Helpers
{
    using System;
    using System.Net;
    using System.IO;

    public class WebRequestMaker
    {
        /// <summary>
        /// When NetworkStatusProvider reports no connection, onTimeoutOrTechFail runs at once on
        /// the calling thread, and neither a request nor a timer is created.
        /// </summary>
        public void StartWithPostAndTimeout(string requestUri, TimeSpan timeout, Action<Stream> onCompleted, Action onTimeoutOrTechFail,string postStr)
        {
            NetworkStatusProvider networkStatusProvider = new NetworkStatusProvider();

            if (!networkStatusProvider.IsConnected)
            {
                onTimeoutOrTechFail();
                return;
            }
            var requestState = new RequestState();
            var request = (HttpWebRequest)WebRequest.Create(requestUri);
            request.Method = "POST";

            request.BeginGetRequestStream(
                beginGetRequestresult =>
                {
                    request.ContentType = "application/x-www-form-urlencoded";
                    try
                    {
                        Stream sr = request.EndGetRequestStream(beginGetRequestresult);
                        StreamWriter sw = new StreamWriter(sr);
                        sw.Write(postStr);
                        // Closing the writer also closes the request stream, which HttpWebRequest
                        // needs before the response can be requested.
                        sw.Close();
                    }
                    catch (Exception)
                    {
                        // No connection, or aborted by the timer below before the request was sent.
                        if (!requestState.WasFailureOrCompleteInvoked)
                        {
                            onTimeoutOrTechFail();
                        }

                        requestState.WasFailureInvoked = true;

                        return;
                    }

                    request.BeginGetResponse(
                    resultBeginGetResponse =>
                    {
                        // Without a response, EndGetResponse is not called and the request counts
                        // as a failure.
                        if (!request.HaveResponse)
                        {
                            if (!requestState.WasFailureOrCompleteInvoked)
                            {
                                onTimeoutOrTechFail();
                            }

                            requestState.WasFailureInvoked = true;

                            return;
                        }

                        try
                        {
                            WebResponse response = request.EndGetResponse(resultBeginGetResponse);
                            Stream stream = response.GetResponseStream();
                            if (stream.CanRead)
                            {
                                {
                                    if (!requestState.WasFailureOrCompleteInvoked)
                                    {
                                        // The response stream is handed over without being closed
                                        // here, so onCompleted owns it.
                                        onCompleted(stream);
                                    }

                                    requestState.WasCompletedInvoked = true;
                                }
                            }
                            else
                            {
                                if (!requestState.WasFailureOrCompleteInvoked)
                                {
                                    onTimeoutOrTechFail();
                                }

                                requestState.WasFailureInvoked = true;
                            }
                        }
                        catch(Exception)
                        {
                            if (!requestState.WasFailureOrCompleteInvoked)
                            {
                                onTimeoutOrTechFail();
                            }

                            requestState.WasFailureInvoked = true;
                        }

                    }, null);
                }, null);

            DispatcherTimerHelper.On(
                timeout,
                () =>
                {
                    if (!request.HaveResponse && !requestState.WasFailureOrCompleteInvoked)
                    {
                        // Aborting makes a pending EndGetRequestStream or EndGetResponse throw,
                        // which lands in the catch blocks above.
                        request.Abort();
                        // The flag is set before the callback runs, so the other paths see that an
                        // outcome was already reported.
                        requestState.WasFailureInvoked = true;

                        onTimeoutOrTechFail();
                    }
                });
        }

        /// <summary>
        /// Holds mutable flags shared by the write, response and timer callbacks of one request;
        /// each call makes a new instance.
        /// </summary>
        public class RequestState
        {
            public bool WasFailureOrCompleteInvoked { get { return WasCompletedInvoked || WasFailureInvoked; } }

            public bool WasFailureInvoked { get; set; }

            public bool WasCompletedInvoked { get; set; }
        }
    }
}
