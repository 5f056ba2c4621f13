/*
 * Sends a registration or login POST and, on success, turns the reply into the app's main state.
 * The choice depends on the cached reply in isolated storage: with none, the code registers the
 * device; otherwise it logs in. The default success handler caches the reply and parses it. It
 * then saves the config and session id, builds the panorama tabs and weather view model, and
 * starts the heartbeat, optional pre-fetch and periodic agent. Failures are queued onto the UI
 * thread and shown as a message box. The static WebClientMaker and PostStr are shared by all three
 * start methods, and each call overwrites them.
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
    public class Login
    {
        /// <summary>
        /// Replaced by a new WebClientMaker on every start call, so it holds only the most recent
        /// request's client.
        /// </summary>
        public static IWebClientMaker WebClientMaker;
        public static IDialogService DialogService;
        public static IIsolatedStorageHelper IsolatedStorageHelper;

        // Write and read from IsolatedStorage
        public static bool HasCachedWebRequestResult
        {
            // Checks the settings store directly for the key, so this is true even when the stored
            // string is empty, whereas the start methods test LastWebRequestResult for null or
            // empty.
            get { return IsolatedStorageSettings.ApplicationSettings.Contains("LoginLastWebRequestResult"); }
        }
        /// <summary>
        /// Raw reply of the last successful request made through OnSuccessfulWebRequest; each get
        /// or set creates a new IsolatedStorageHelper and stores it in the static field.
        /// </summary>
        public static string LastWebRequestResult
        {
            get
            {
                IsolatedStorageHelper = new IsolatedStorageHelper();
                return (string)IsolatedStorageHelper.GetSetting("LoginLastWebRequestResult");
            }
            set
            {
                IsolatedStorageHelper = new IsolatedStorageHelper();
                IsolatedStorageHelper.SetSetting("LoginLastWebRequestResult", value);
            }
        }

        // Login related
        public static string PostStr;
        public static Popup Popup;

        /// <summary>
        /// With no cached reply, the request is a registration string that includes Pkgid and
        /// DeviceName; otherwise it is a login string with an empty fifth argument and MsgsTamp.
        /// The timeout is 15 seconds, and only the failure callback is queued onto the UI thread,
        /// where the message box is shown.
        /// </summary>
        public static void StartRequest()
        {
            //first time ,  to reg 
            //else to login
            ConfigService config = ConfigService.GetInstance();
            if (string.IsNullOrEmpty(LastWebRequestResult))
            {
                PostStr = PostStringBuilder.BuildRegString(config.Config.Pid,config.Config.Vid,config.Config.DeviceUniqueId,
                    config.Config.Cellid,config.Config.Pkgid,config.Config.DeviceName,"1");
            }
            else
            {
                PostStr = PostStringBuilder.BuildLoginString(config.Config.Pid, config.Config.Vid, config.Config.DeviceUniqueId,
                    config.Config.Cellid,"",config.Config.MsgsTamp, "1");
            }
            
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
        /// Same register-or-login choice as StartRequest, but the caller's handler replaces
        /// OnSuccessfulWebRequest, so none of the caching, parsing or tab setup happens unless the
        /// caller does it.
        /// </summary>
        public static void StartRequestWithOnSuccessful(Action<UploadStringCompletedEventArgs> OnSuccessful)
        {
            ConfigService config = ConfigService.GetInstance();
            if (string.IsNullOrEmpty(LastWebRequestResult))
            {
                PostStr = PostStringBuilder.BuildRegString(config.Config.Pid, config.Config.Vid, config.Config.DeviceUniqueId,
                    config.Config.Cellid, config.Config.Pkgid, config.Config.DeviceName, "1");
            }
            else
            {
                PostStr = PostStringBuilder.BuildLoginString(config.Config.Pid, config.Config.Vid, config.Config.DeviceUniqueId,
                    config.Config.Cellid, "", config.Config.MsgsTamp, "1");
            }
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
        /// The parameter named OnFailedWebRequest hides the static method of that name, so the
        /// lambda queues the caller's handler, not the default message box.
        /// </summary>
        public static void StartRequestWithOnSuccessfulAndOnFailed(Action<UploadStringCompletedEventArgs> OnSuccessful,Action OnFailedWebRequest)
        {
            ConfigService config = ConfigService.GetInstance();
            if (string.IsNullOrEmpty(LastWebRequestResult))
            {
                PostStr = PostStringBuilder.BuildRegString(config.Config.Pid, config.Config.Vid, config.Config.DeviceUniqueId,
                    config.Config.Cellid, config.Config.Pkgid, config.Config.DeviceName,"1");
            }
            else
            {
                PostStr = PostStringBuilder.BuildLoginString(config.Config.Pid, config.Config.Vid, config.Config.DeviceUniqueId,
                    config.Config.Cellid,"",config.Config.MsgsTamp, "1");
            }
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
        /// The reply is cached before parsing, so a later start call takes the login branch instead
        /// of registration; Config and SessionId are saved only after XmlParser.ParseXml has run.
        /// </summary>
        public static void OnSuccessfulWebRequest(UploadStringCompletedEventArgs e)
        {

            DataService dataService = DataService.GetInstance();
            LastWebRequestResult = e.Result;
            XmlParser.ParseXml(LastWebRequestResult);

            IsolatedStorageHelper isolatedStorageHelper = new IsolatedStorageHelper();
            isolatedStorageHelper.SetSetting("Config", ConfigService.GetInstance().Config);
            isolatedStorageHelper.SetSetting("SessionId", ConfigService.GetInstance().Config.SessionId);

            dataService.ParseToPanoramaItems();

            ViewModelLocator.MainStatic.TabNewsItems =  dataService.RootModel.PanoramaItems;
            // Assumes PanoramaItems has at least three entries: index 0 fills the attention tab, 1
            // hot news, 2 the other tab.
            ViewModelLocator.MainStatic.TabAttention = dataService.RootModel.PanoramaItems[0];
            ViewModelLocator.MainStatic.TabHotNews = dataService.RootModel.PanoramaItems[1];
            ViewModelLocator.MainStatic.TabOther = dataService.RootModel.PanoramaItems[2];

            ViewModelLocator.MainStatic.WeatherVm = dataService.RootModel.WeatherItems;

            

            // The heartbeat, the pre-fetch (run when Config.PreGet is true, which is its initial
            // value) and the periodic agent start only after the tabs and weather are bound.
            HeartBeat.StartService();

            //Start other requests
            if (ConfigService.GetInstance().Config.PreGet)
            {
                PreGet.StartRequest();
            }

           
            WallBulletin.StartPeriodicAgent();
        }


        /// <summary>
        /// Default failure handler for StartRequest and StartRequestWithOnSuccessful; shows a fixed
        /// message box with a single OK button asking the user to check the network connection.
        /// </summary>
        public static void OnFailedWebRequest()
        {
            DialogService = new DialogService();
            DialogService.ShowMessageBox("无法获取最新信息，请检查您的网络连接", "抱歉！", MessageBoxButton.OK);
        }
    }
}
