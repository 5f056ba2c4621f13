/*
 * Runs the application lifecycle. On launch it creates the local database if it is absent. It then
 * restores the cached config, news, picture, weather and opened-news lists from isolated storage
 * settings into the singleton services, and sets a location string. On deactivation and closing it
 * writes the same lists back. LoadCache and SaveCache use the same setting names, so a key renamed
 * in one must be renamed in the other. Pictures are stored as Model.PictureItem copies and rebuilt
 * as PictureItemViewModel objects on load. It also builds the TransitionFrame that becomes the
 * root visual after the first navigation.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using LanvaZo.BLL;
using LanvaZo.Framework;
using LanvaZo.Model;
using LanvaZo.ViewModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace LanvaZo
{
    public partial class App
    {
        public static int TempIndex;
        public static bool IsNewsPage;
        /// <summary>
        /// Set on deactivation; nothing in this class ever resets it, so it stays true after the
        /// app is reactivated.
        /// </summary>
        public static bool IsDeactivated;
        public static bool ShowLoading;

        public static Popup Popup = new Popup();

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            UnhandledException += Application_UnhandledException;

            InitializeComponent();

            // Only builds the frame here; it becomes RootVisual later, in
            // CompleteInitializePhoneApplication, once the first navigation has finished.
            InitializePhoneApplication();
        }

        /// <summary>
        /// The order matters. The database check runs first, and LoadCache then replaces Config
        /// with the cached copy. Only after that does GetLocation write Cellid into whichever
        /// Config is current, so a cached Cellid is always overwritten on launch.
        /// </summary>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Is Need to Update Version
            if (VersionService.IsNeedUpdateVersion())
            {
                VersionService.UpdateVersion();
            }

            // Load Cached Date
            LoadCache();

            // Get Location From Gps or Phone Tower
            GetLocation();
        }

        /// <summary>
        /// Each setting is read twice, once for the null test and once for the value. An as cast
        /// gives null when the stored object has another type, and for NewsItems, WeatherItems and
        /// Opened that null replaces the current value. PictureItems are appended to whatever the
        /// collection already holds rather than assigned.
        /// </summary>
        private void LoadCache()
        {
            var isolatedStorageHelper = new IsolatedStorageHelper();
            // IsolatedStorageSetting
            if (isolatedStorageHelper.GetSetting("Config") != null)
            {
                ConfigService.GetInstance().Config =
                    isolatedStorageHelper.GetSetting("Config") as Config;
            }

            if (isolatedStorageHelper.GetSetting("NewsItems") != null)
            {
                DataService.GetInstance().RootModel.NewsItems =
                    isolatedStorageHelper.GetSetting("NewsItems") as System.Collections.ObjectModel.ObservableCollection<NewsItem>;
            }
            if (isolatedStorageHelper.GetSetting("PictureItems") != null)
            {
                var pictureItems =
                    isolatedStorageHelper.GetSetting("PictureItems") as System.Collections.ObjectModel.ObservableCollection<Model.PictureItem>;
                foreach (var item in pictureItems)
                {
                    var picture = new PictureItemViewModel();

                    picture.Title = item.Title;
                    picture.Date = item.Date;
                    picture.Idate = item.Idate;
                    picture.From = item.From;
                    picture.Txt = item.Txt;
                    picture.Img = item.Img;
                    picture.Pimg = item.Pimg;
                    DataService.GetInstance().RootModel.PictureItems.Add(picture);
                }
            }
            if (isolatedStorageHelper.GetSetting("WeatherItems") != null)
            {
                DataService.GetInstance().RootModel.WeatherItems =
                    isolatedStorageHelper.GetSetting("WeatherItems") as WeatherViewModel;
            }

            if (isolatedStorageHelper.GetSetting("Opened") != null)
            {
                DataService.GetInstance().RootModel.OpenedNews = isolatedStorageHelper.GetSetting("Opened") as IList<Opened>;
            }

            // When Login.LastWebRequestResult already holds text, the method ends here and the
            // bundled stylesheet is not copied.
            if (!string.IsNullOrEmpty(Login.LastWebRequestResult)) return;

            // Copies the Wap30.css resource from the assembly into isolated storage under PreGet,
            // the same folder NewsBrowserPage sets as its browser Base.
            var streamResourceInfo = GetResourceStream(new Uri("/LanvaZo;component/Wap30.css", UriKind.Relative));
            if (streamResourceInfo != null)
            {
                var stream = streamResourceInfo.Stream;
                var sr = new StreamReader(stream);
                // ReadToEnd consumes the whole stream, so Peek returns -1 afterwards and the body
                // runs once. The directory is created before the file is written into it.
                while (sr.Peek() != -1)
                {
                    var result = sr.ReadToEnd();
                    isolatedStorageHelper.CreateDirectory(@"PreGet/Portals/_default/Skins/Wap");
                    isolatedStorageHelper.CreateFileWithContent(@"PreGet/Portals/_default/Skins/Wap/Wap30.css", result, true);
                }
                sr.Close();
            }
        }

        /// <summary>
        /// Writes under the same keys LoadCache reads, plus SessionId, which LoadCache does not
        /// read back. Config must be non-null here because its SessionId is read.
        /// </summary>
        private void SaveCache()
        {
            var isolatedStorageHelper = new IsolatedStorageHelper();
            // IsolatedStorageSetting
            isolatedStorageHelper.SetSetting("Config", ConfigService.GetInstance().Config);
            isolatedStorageHelper.SetSetting("SessionId", ConfigService.GetInstance().Config.SessionId);
            isolatedStorageHelper.SetSetting("NewsItems", DataService.GetInstance().RootModel.NewsItems);

            // Picture view models are copied field by field into Model.PictureItem objects, the
            // type LoadCache expects under PictureItems. The same seven fields are copied in both
            // directions, so a new field must be added to both loops.
            var pictureItems = new System.Collections.ObjectModel.ObservableCollection<Model.PictureItem>();

            foreach (var item in DataService.GetInstance().RootModel.PictureItems)
            {
                var picture = new Model.PictureItem();
                picture.Title = item.Title;
                picture.Date = item.Date;
                picture.Idate = item.Idate;
                picture.From = item.From;
                picture.Txt = item.Txt;
                picture.Img = item.Img;
                picture.Pimg = item.Pimg;

                pictureItems.Add(picture);
            }

            isolatedStorageHelper.SetSetting("PictureItems", pictureItems);
            isolatedStorageHelper.SetSetting("WeatherItems", DataService.GetInstance().RootModel.WeatherItems);

            isolatedStorageHelper.SetSetting("Opened", DataService.GetInstance().RootModel.OpenedNews);
        }

        /// <summary>
        /// TryStart waits up to four seconds for the provider to start, and Position is then read
        /// once. With a fix, Cellid holds longitude, latitude and two empty fields, e.g.
        /// 10.5,20.25,, and otherwise it is ,,, with all four fields empty. The watcher is stopped
        /// right away, so no later updates arrive.
        /// </summary>
        private void GetLocation()
        {
            var watcher = new GeoCoordinateWatcher();
            watcher.TryStart(false, TimeSpan.FromSeconds(4));
            var coord = watcher.Position.Location;
            if (!coord.IsUnknown)
                ConfigService.GetInstance().Config.Cellid = coord.Longitude + @"," + coord.Latitude + @",,";
            else ConfigService.GetInstance().Config.Cellid = @",,,";
            watcher.Stop();
        }

        /// <summary>
        /// When the instance was kept in memory, the static services still hold their data and
        /// nothing is reloaded. Otherwise the cache is reloaded, and any exception from it is
        /// swallowed, leaving whatever state loading had reached.
        /// </summary>
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Ensure that required application state is restored here
            if (!e.IsApplicationInstancePreserved)
            {
                // Load Date
                try
                {
                    LoadCache();
                }
                catch (Exception)
                {
                }
            }
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            SaveCache();
            IsDeactivated = true;
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            SaveCache();
            ViewModelLocator.Cleanup();
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Only breaks into an attached debugger; e.Handled is not set, so the exception continues
        /// with default handling.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        #region Phone application initialization

        private bool phoneApplicationInitialized = false;

        /// <summary>
        /// The flag makes a second call keep the existing frame instead of building another.
        /// </summary>
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Runs once. After the first navigation it assigns RootVisual and then detaches itself
            // from Navigated.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
