// Stand-in for System.Net.WebClient as the phone has it: UploadStringAsync, OpenReadAsync and CancelAsync only,
// completion raised through the caller's SynchronizationContext, and OpenReadCompleted's Result the whole reply in a
// seekable stream. Built on HttpClient; the standard http_proxy setting is read for each request.
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net
{
    internal static class PhoneHttp
    {
        internal static HttpClient Create()
        {
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            var handler = new HttpClientHandler();
            if (!string.IsNullOrEmpty(proxy)) handler.Proxy = new WebProxy(proxy);
            return new HttpClient(handler);
        }
    }

    public class UploadStringCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly string result;

        internal UploadStringCompletedEventArgs(string result, Exception error) : base(error, false, null)
        {
            this.result = result;
        }

        public string Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return result;
            }
        }
    }

    public delegate void UploadStringCompletedEventHandler(object sender, UploadStringCompletedEventArgs e);

    public class OpenReadCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly Stream result;

        internal OpenReadCompletedEventArgs(Stream result, Exception error) : base(error, false, null)
        {
            this.result = result;
        }

        public Stream Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return result;
            }
        }
    }

    public delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);

    public class WebClient
    {
        public WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();

        public bool IsBusy { get; private set; }

        public event UploadStringCompletedEventHandler UploadStringCompleted;

        public event OpenReadCompletedEventHandler OpenReadCompleted;

        private CancellationTokenSource cancel;

        public void UploadStringAsync(Uri address, string method, string data)
        {
            Start(async (client, token) =>
            {
                var request = new HttpRequestMessage(new HttpMethod(method), address) { Content = new StringContent(data, Encoding.UTF8) };
                string contentType = Headers[HttpRequestHeader.ContentType];
                if (contentType != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                using (var response = await client.SendAsync(request, token))
                    return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync(token);
            }, (result, error) => UploadStringCompleted?.Invoke(this, new UploadStringCompletedEventArgs(result, error)));
        }

        public void OpenReadAsync(Uri address)
        {
            Start(async (client, token) => new MemoryStream(await client.GetByteArrayAsync(address, token)),
                (result, error) => OpenReadCompleted?.Invoke(this, new OpenReadCompletedEventArgs(result, error)));
        }

        /// <summary>Stops the request under way; its completion comes with a RequestCanceled error.</summary>
        public void CancelAsync()
        {
            cancel?.Cancel();
        }

        private void Start<T>(Func<HttpClient, CancellationToken, Task<T>> send, Action<T, Exception> complete) where T : class
        {
            // A second request made while one is under way is started anyway, and CancelAsync then
            // reaches only the newest one; WebClient instead throws NotSupportedException.
            IsBusy = true;
            var token = (cancel = new CancellationTokenSource()).Token;
            var context = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                T result = null;
                Exception error = null;
                try
                {
                    using (var client = PhoneHttp.Create()) result = await send(client, token);
                }
                catch (Exception e)
                {
                    // A failed HTTP status arrives as a WebException with no Response and Status
                    // UnknownError, unlike WebClient, whose error for such a status carries the
                    // Response and ProtocolError.
                    error = token.IsCancellationRequested ? new WebException("The request was canceled.", WebExceptionStatus.RequestCanceled) : new WebException(e.Message, e);
                }
                SendOrPostCallback done = _ =>
                {
                    IsBusy = false;
                    complete(result, error);
                };
                if (context != null) context.Post(done, null);
                else done(null);
            });
        }
    }
}
