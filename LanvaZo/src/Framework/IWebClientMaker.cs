using System;
using System.Net;

namespace LanvaZo.Framework
{
    public interface IWebClientMaker
    {
        /// <summary>
        /// PostStr goes out as a form-urlencoded POST body, and timeout bounds the wait.
        /// </summary>
        void StartWithPostAndTimeout(string requestUri, TimeSpan timeout, Action<UploadStringCompletedEventArgs> onCompleted, Action OnTimeoutOrTechFail, string PostStr);
    }
}
