/*
 * Sends one form-encoded POST through a new WebClient and reports the outcome through two
 * callbacks: onCompleted gets the event args when no error occurred, and onFailed runs on a
 * request error or when onCompleted throws.
 */
using System;
using System.Net;

namespace PridaTro
{
	//POST请求封装
	public class WebClientMaker
	{
		public void StartWithPost(string  requestUri, Action<UploadStringCompletedEventArgs> onCompleted, Action onFailed, string postStr)
		{
			Uri uri = new Uri(requestUri);
			var webClient = new WebClient();

			// The handler is attached before the upload starts so the completion is not missed.
			webClient.UploadStringCompleted += (sender, e) =>
			{
				//调用成功时（没有抛出异常），回调指定的处理方法；请求失败或处理出错时回调 onFailed
                try
                {
                    if (e.Error == null)
                    {
                        onCompleted(e);
                    }
                    else
                    {
                        onFailed();
                    }
                }
                catch (Exception)
                {
                    // This also runs when onCompleted itself throws, after it may have done part
                    // of its work.
                    onFailed();
                }
            };

			//POST方式上传数据，只调用一次，否则会上传失败
			webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
			// Returns immediately; the result arrives only through the handler above.
			webClient.UploadStringAsync(uri, "POST", postStr);
		}
	}
}
