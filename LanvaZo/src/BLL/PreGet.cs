/*
 * Fetches article pages ahead of time. StartRequest posts a preget body built from the session id,
 * pid and the MsgsCacheid that HeartBeat stores, with a 30-second timeout.
 * StartServiceWithOnSuccessful sends the same request but hands the reply to the caller.
 * ParsePreGet parses on a thread-pool thread and writes each cnts child's text into isolated
 * storage as PreGet\<hash of url>.html. Network failures and parse or write failures both end in
 * OnFailedWebRequest, which shows an apology message.
 */
using System;
using System.Linq;
using System.Net;
using LanvaZo.Framework;
using System.Xml.Linq;
using System.Threading;
using LanvaZo.Framework.Helpers;
using System.IO;

namespace LanvaZo.BLL
{
    public class PreGet
    {
        public static IWebClientMaker WebClientMaker;
        public static IDialogService DialogService;
        public static IIsolatedStorageHelper IsolatedStorageHelper;

        public static String PostStr;
        public static Boolean HasCachedWebRequestResult
        {
            get
            {
                return System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("PreGetLastWebRequestResult");
            }
        }

        public static String LastWebRequestResult
        {
            get
            {
                IsolatedStorageHelper = new IsolatedStorageHelper();
                return (String)IsolatedStorageHelper.GetSetting("PreGetLastWebRequestResult");
            }
            set
            {
                IsolatedStorageHelper = new IsolatedStorageHelper();
                IsolatedStorageHelper.SetSetting("PreGetLastWebRequestResult", value);
            }
        }

        public static void StartRequest()
        {
            ConfigService config = ConfigService.GetInstance();
            PostStr = PostStringBuilder.BuildPreGetStr(config.Config.SessionId, config.Config.Pid , config.Config.MsgsCacheid, "1", "1");

            WebClientMaker = new WebClientMaker();
            WebClientMaker.StartWithPostAndTimeout(config.Config.RequestUrl, TimeSpan.FromSeconds(30), OnSuccessfulWebRequest, () =>
            {
                Framework.Helpers.DispatcherHelper.BeginInvokeOnUIThreadAtEndOfQueue(OnFailedWebRequest);
            }, PostStr);
        }

        /// <summary>
        /// A caller with its own handler can pass the reply on to the public ParsePreGet.
        /// </summary>
        public static void StartServiceWithOnSuccessful(Action<UploadStringCompletedEventArgs> OnSuccessful)
        {
            ConfigService config = ConfigService.GetInstance();
            PostStr = PostStringBuilder.BuildPreGetStr(config.Config.SessionId, config.Config.Pid, config.Config.MsgsCacheid, "1", "1");

            WebClientMaker = new WebClientMaker();
            WebClientMaker.StartWithPostAndTimeout(config.Config.RequestUrl, TimeSpan.FromSeconds(30), OnSuccessful, () =>
            {
                Framework.Helpers.DispatcherHelper.BeginInvokeOnUIThreadAtEndOfQueue(OnFailedWebRequest);
            }, PostStr);
        }
        private static void OnSuccessfulWebRequest(UploadStringCompletedEventArgs e)
        {           
            ParsePreGet(e.Result);
        }
        public static void ParsePreGet(String strXml)
        {
             // Parsing and file writes run off the UI thread; only the failure handler, which
             // shows a message box, is marshalled back.
             ThreadPool.QueueUserWorkItem(state =>      
            {
              try
              {
                  XElement resp = XElement.Parse(strXml);
                  // ret="-1" means no content; any other value continues. A reply that is not
                  // XML, or lacks ret or cnts, is reported as a failed request.
                  if (resp.Attribute("ret").Value == "-1")
                  {
                      return;
                  }

                  IsolatedStorageHelper isolatedStorageHelper = new IsolatedStorageHelper();
                  XElement coArray = resp.Element("cnts");

                  //保存md5，content到独立存储
                  isolatedStorageHelper.CreateDirectory("PreGet");
                  // The directory is created before any file goes into it. Each name is the same
                  // hash NewsItem.MD5 computes from the article Url, so a NewsItem can locate its
                  // cached page.
                  foreach (XElement item_node in coArray.Elements())
                  {
                      string MD5 = MD5Helper.GetMd5String(item_node.Attribute("url").Value);
                      isolatedStorageHelper.CreateFileWithContent("PreGet\\" + MD5 + ".html", item_node.Value, false);
                  }
              }
              catch (Exception)
              {
                  Framework.Helpers.DispatcherHelper.BeginInvokeOnUIThreadAtEndOfQueue(OnFailedWebRequest);
              }
            });
        }

        private static void OnFailedWebRequest()
        {
            // ShowMessageBox itself queues the box onto the UI thread.
            DialogService = new DialogService();
            DialogService.ShowMessageBox("无法获取最新信息，请检查您的网络连接", "抱歉！", System.Windows.MessageBoxButton.OK);
        }

    }
}
