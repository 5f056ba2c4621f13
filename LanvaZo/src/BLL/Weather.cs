/*
 * Requests weather for one city, using the session id and Pid from the shared config. The request
 * has a 15-second timeout, and failures are shown as a message box on the UI thread. The string-id
 * entry point caches the raw reply under its own settings key and parses it with
 * XmlParser.ParseWeather. The int-id entry point hands the reply to the caller instead. PostStr
 * and WebClientMaker are static, and every call overwrites them.
 */
using System;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Controls.Primitives;
using LazyListBox;
using LanvaZo.BLL;
using LanvaZo.Framework;
using LanvaZo.Framework.Helpers;
using LanvaZo.Model;
using LanvaZo.Pages;
using LanvaZo.ViewModel;

namespace LanvaZo.BLL
{
    public class Weather
    {
        public static IWebClientMaker WebClientMaker;
        public static IDialogService DialogService;
        public static IIsolatedStorageHelper IsolatedStorageHelper;

        // Write and read from IsolatedStorage
        public static bool HasCachedWebRequestResult
        {
            get { return IsolatedStorageSettings.ApplicationSettings.Contains("WeatherLastWebRequestResult"); }
        }
        /// <summary>
        /// Holds the cached weather reply under a key of its own, separate from the login cache;
        /// only the private success handler writes it.
        /// </summary>
        public static string LastWebRequestResult
        {
            get
            {
                IsolatedStorageHelper = new IsolatedStorageHelper();
                return (string)IsolatedStorageHelper.GetSetting("WeatherLastWebRequestResult");
            }
            set
            {
                IsolatedStorageHelper = new IsolatedStorageHelper();
                IsolatedStorageHelper.SetSetting("WeatherLastWebRequestResult", value);
            }
        }

        public static string PostStr;

         /// <summary>
         /// Reads Config.SessionId and Pid at call time, so whatever an earlier login left there is
         /// what gets sent.
         /// </summary>
         public static void StartRequest(string cityId)
        {
            ConfigService config = ConfigService.GetInstance();
            PostStr = PostStringBuilder.BuildWeatherStr(config.Config.SessionId, config.Config.Pid, cityId, "1");
            WebClientMaker = new WebClientMaker();
            WebClientMaker.StartWithPostAndTimeout(config.Config.RequestUrl,
                                                   TimeSpan.FromSeconds(15),
                                                   OnSuccessfulWebRequest,
                                                   () =>
                                                       DispatcherHelper.BeginInvokeOnUIThreadAtEndOfQueue(
                                                           OnFailedWebRequest),
                                                   PostStr);
        }

         /// <summary>
         /// Converts the int city id with ToString; the caller's handler replaces the private one,
         /// so nothing is cached or parsed here.
         /// </summary>
         public static void StartRequestWithOnSuccessful(int cityId, Action<UploadStringCompletedEventArgs> OnSuccessful)
         {
             ConfigService config = ConfigService.GetInstance();
             PostStr = PostStringBuilder.BuildWeatherStr(config.Config.SessionId, config.Config.Pid,cityId.ToString(), "1");
             WebClientMaker = new WebClientMaker();
             WebClientMaker.StartWithPostAndTimeout(config.Config.RequestUrl,
                                                    TimeSpan.FromSeconds(15),
                                                    OnSuccessful,
                                                    () =>
                                                        DispatcherHelper.BeginInvokeOnUIThreadAtEndOfQueue(
                                                            OnFailedWebRequest),
                                                    PostStr);
         }

         /// <summary>
         /// Stores the reply first, then parses that same string with XmlParser.ParseWeather.
         /// </summary>
         private static void OnSuccessfulWebRequest(UploadStringCompletedEventArgs e)
         {
             LastWebRequestResult = e.Result;
             XmlParser.ParseWeather(LastWebRequestResult);
         }

         private static void OnFailedWebRequest()
         {
             DialogService = new DialogService();
             DialogService.ShowMessageBox("无法获取天气信息，请检查您的网络连接", "抱歉！", MessageBoxButton.OK);
         }


    }
}
