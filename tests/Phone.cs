using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using LanvaZo;
using LanvaZo.BLL;
using LanvaZo.ViewModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvaZo.Tests
{
    /// <summary>
    /// Runs the app as the phone host does, against the replacement news server started here on a free loopback
    /// port and set as the proxy. One app run at a time: each start clears the app's statics, as a new process would.
    /// </summary>
    public static class Phone
    {
        public static readonly string DataFile = Path.Combine(Path.GetTempPath(), "lanvazo-news-" + Guid.NewGuid().ToString("N") + ".xml");
        public static readonly string Proxy;
        private static readonly Capture output = new Capture();

        static Phone()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // the first heartbeat waits five minutes, so a test's own call starts the one it checks
            File.WriteAllText(DataFile, File.ReadAllText("news.xml").Replace("heartbeatspan=\"1,5\"", "heartbeatspan=\"5,5\""));
            var server = new NewsServer.Server(DataFile, 0);
            server.Start();
            Proxy = "http://127.0.0.1:" + server.Port;
            Environment.SetEnvironmentVariable("http_proxy", Proxy);
            Console.SetOut(output);
        }

        public static App App { get; private set; }

        public static PhoneApplicationFrame Frame
        {
            get { return App.RootFrame; }
        }

        public static T Page<T>() where T : PhoneApplicationPage
        {
            return Ui(() => Frame.Content as T);
        }

        public static T Find<T>(string name) where T : class
        {
            return Ui(() => ((PhoneApplicationPage)Frame.Content).FindName(name) as T);
        }

        public static void Ui(Action action)
        {
            Deployment.Current.Dispatcher.Invoke(action);
        }

        public static T Ui<T>(Func<T> func)
        {
            T result = default(T);
            Deployment.Current.Dispatcher.Invoke(() => result = func());
            return result;
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            var end = DateTime.Now.AddSeconds(20);
            while (!Ui(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        public static string Output
        {
            get { return output.Text; }
        }

        /// <summary>A new install: empty isolated store, nothing registered.</summary>
        public static void Install()
        {
            NewRun();
            for (int tries = 0; ; tries++)
            {
                try
                {
                    IsolatedStorageFile.GetUserStoreForApplication().Remove();
                    break;
                }
                catch (IsolatedStorageException)
                {
                    // the last run's downloads may still be writing
                    if (tries == 50) throw;
                    Thread.Sleep(100);
                }
            }
            if (ScheduledActionService.Find(WallBulletin.PeriodicTaskName) != null) ScheduledActionService.Remove(WallBulletin.PeriodicTaskName);
        }

        /// <summary>A new process of the app: its statics and the loaded settings are gone, the store stays.</summary>
        public static void NewRun()
        {
            Ui(() => { });
            typeof(IsolatedStorageSettings).GetField("applicationSettings", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(DataService).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(ConfigService).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            DataService.GetInstance();
            ViewModelLocator.ClearMain();
            HeartBeat.UpdateNewsItems = null;
            App.IsNewsPage = false;
            output.Clear();
        }

        /// <summary>Creates the app and raises Launching, as the phone does; back from tombstoning it raises
        /// Activated instead.</summary>
        public static void Launch(bool launching = true)
        {
            Ui(() =>
            {
                App = new App();
                if (launching) PhoneApplicationService.Current.RaiseLaunching();
                else PhoneApplicationService.Current.RaiseActivated(false);
            });
        }

        /// <summary>Launches and shows the manifest's start page, then waits for the home screen to fill.</summary>
        public static void Start(bool waitForLogin = true)
        {
            Launch();
            Navigate("/MainPage.xaml");
            if (waitForLogin) WaitFor(() => ViewModelLocator.MainStatic.TabAttention != null && DataService.GetInstance().RootModel.Pictures.Pictures.Count > 0, "login and pictures");
        }

        public static void Navigate(string uri)
        {
            object before = Ui(() => Frame.Content);
            Ui(() => Frame.Navigate(new Uri(uri, UriKind.Relative)));
            WaitFor(() => Frame.Content != before, uri);
        }

        /// <summary>A press on a named element, then the navigation it queued, if any.</summary>
        public static void Tap(string name)
        {
            Ui(() => Find<UIElement>(name).Press());
            Ui(() => { });
        }

        public static void Select(string name, int index)
        {
            Ui(() => Find<System.Windows.Controls.Primitives.Selector>(name).SelectedIndex = index);
            Ui(() => { });
        }

        public static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static bool StoreHas(string file)
        {
            return IsolatedStorageFile.GetUserStoreForApplication().FileExists(file);
        }

        private class Capture : TextWriter
        {
            private readonly StringBuilder text = new StringBuilder();

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            public string Text
            {
                get { lock (text) return text.ToString(); }
            }

            public void Clear()
            {
                lock (text) text.Clear();
            }

            public override void Write(char value)
            {
                lock (text) text.Append(value);
            }

            public override void Write(string value)
            {
                lock (text) text.Append(value);
            }
        }
    }
}
