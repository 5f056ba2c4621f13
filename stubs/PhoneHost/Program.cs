// Stand-in for the phone launching the app: sets the working folder to the install folder, starts the UI thread,
// creates App, raises Launching and navigates to the manifest's NavigationPage; then a device shell on stdin stands
// in for the touch screen (show, tap NAME [N], link HREF, appbar TEXT, back, wait SECONDS, agent, deactivate, activate,
// quit).
// Message boxes, tile updates, page and browser navigations and the agent's end are printed as they happen.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public static class Program
    {
        private static LanvaZo.App app;
        private static readonly HashSet<WebBrowser> watchedBrowsers = new HashSet<WebBrowser>();

        public static int Main(string[] args)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            if (args.Contains("--fresh")) IsolatedStorageFile.GetUserStoreForApplication().Remove();

            var manifest = XElement.Load(Path.Combine("Properties", "WMAppManifest.xml"));
            string startPage = (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage");
            var agentEntry = manifest.Descendants("BackgroundServiceAgent").FirstOrDefault();

            var dispatcher = Deployment.Current.Dispatcher;
            dispatcher.Unhandled = e =>
            {
                Console.WriteLine("[unhandled] " + e);
                Environment.Exit(1);
            };
            dispatcher.Invoke(() =>
            {
                app = new LanvaZo.App();
                app.RootFrame.Navigated += (s, e) =>
                {
                    Console.WriteLine("[page] " + e.Uri);
                    WatchBrowsers(e.Content as PhoneApplicationPage);
                };
                PhoneApplicationService.Current.RaiseLaunching();
                app.RootFrame.Navigate(new Uri("/" + startPage, UriKind.Relative));
            });

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                string rest = words.Length > 1 ? words[1].Trim() : "";
                try
                {
                    switch (words[0])
                    {
                        case "show":
                            dispatcher.Invoke(Show);
                            break;
                        case "tap":
                            dispatcher.Invoke(() => Tap(rest));
                            break;
                        case "link":
                            dispatcher.Invoke(() => Link(rest));
                            break;
                        case "appbar":
                            dispatcher.Invoke(() => AppBar(rest));
                            break;
                        case "back":
                            bool canGoBack = false;
                            dispatcher.Invoke(() =>
                            {
                                canGoBack = app.RootFrame.CanGoBack;
                                if (canGoBack) app.RootFrame.GoBack();
                            });
                            if (!canGoBack) return Quit();
                            break;
                        case "wait":
                            Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                            break;
                        case "agent":
                            dispatcher.Invoke(() => RunAgent(agentEntry));
                            break;
                        case "deactivate":
                            dispatcher.Invoke(() =>
                            {
                                app.RootFrame.Deactivate();
                                PhoneApplicationService.Current.RaiseDeactivated();
                            });
                            Console.WriteLine("[app] deactivated");
                            break;
                        case "activate":
                            dispatcher.Invoke(() =>
                            {
                                PhoneApplicationService.Current.RaiseActivated(false);
                                app.RootFrame.Activate();
                            });
                            break;
                        case "quit":
                            return Quit();
                        default:
                            Console.WriteLine("commands: show, tap NAME [N], link HREF, appbar TEXT, back, wait SECONDS, agent, deactivate, activate, quit");
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("[error] " + e.Message);
                }
            }
            return Quit();
        }

        private static int Quit()
        {
            Deployment.Current.Dispatcher.Invoke(() => PhoneApplicationService.Current.RaiseClosing());
            Console.WriteLine("[app] closed");
            return 0;
        }

        private static PhoneApplicationPage CurrentPage
        {
            get { return app.RootFrame.Content as PhoneApplicationPage; }
        }

        private static void WatchBrowsers(PhoneApplicationPage page)
        {
            if (page == null) return;
            foreach (var browser in page.ElementNames.Select(page.FindName).OfType<WebBrowser>())
            {
                if (watchedBrowsers.Add(browser)) browser.Navigated += (s, e) => Console.WriteLine("[browser] " + (e.Uri == null ? "(page from string)" : e.Uri.ToString()));
            }
        }

        private static void Show()
        {
            var page = CurrentPage;
            if (page == null)
            {
                Console.WriteLine("(no page)");
                return;
            }
            Console.WriteLine("[page] " + page.GetType().FullName);
            foreach (string name in page.ElementNames)
            {
                var element = page.FindName(name);
                Console.WriteLine("  " + name + " (" + element.GetType().Name + ")" + Describe(element));
                var selector = element as Selector;
                if (selector == null) continue;
                var items = selector.Items;
                for (int i = 0; i < items.Count; i++)
                    Console.WriteLine("    " + (i == selector.SelectedIndex ? "> " : "  ") + i + " " + ItemText(items[i], i == selector.SelectedIndex));
            }
            var bar = page.ApplicationBar;
            if (bar != null) Console.WriteLine("  appbar: " + string.Join(", ", bar.Buttons.OfType<ApplicationBarIconButton>().Select(b => b.Text)));
        }

        private static string Describe(object element)
        {
            var text = element as TextBlock;
            if (text != null) return ": " + text.Text;
            var browser = element as WebBrowser;
            if (browser != null) return ": " + browser.Source;
            var image = element as Image;
            if (image != null) return image.Source == null ? ": (none)" : ": " + ((image.Source as BitmapImage)?.UriSource?.ToString() ?? "(picture)");
            var selector = element as Selector;
            if (selector != null) return ": " + selector.Items.Count + " items, selected " + selector.SelectedIndex;
            var button = element as ApplicationBarIconButton;
            if (button != null) return ": " + button.Text;
            return "";
        }

        private static string ItemText(object item, bool selected)
        {
            foreach (string name in new[] { "Title", "Name", "Txt", "Degree" })
            {
                var value = item.GetType().GetProperty(name)?.GetValue(item);
                if (value == null) continue;
                if (!selected) return value.ToString();
                // the selected item shows its numbers too, such as the switches a tap turns
                return value + string.Concat(item.GetType().GetProperties()
                    .Where(p => p.PropertyType == typeof(int))
                    .Select(p => " | " + p.Name + "=" + p.GetValue(item)));
            }
            return item.ToString();
        }

        private static void Tap(string what)
        {
            string[] parts = what.Split(' ');
            var element = CurrentPage?.FindName(parts[0]);
            if (element == null)
            {
                Console.WriteLine("no element " + parts[0]);
                return;
            }
            var selector = element as Selector;
            if (selector != null && parts.Length > 1) selector.SelectedIndex = int.Parse(parts[1]);
            else if (element is UIElement) ((UIElement)element).Press();
            else if (element is ApplicationBarIconButton) ((ApplicationBarIconButton)element).Press();
        }

        /// <summary>A tap on a link in the shown page: its browser navigates to the HREF as the page gives it.</summary>
        private static void Link(string href)
        {
            var page = CurrentPage;
            var browser = page?.ElementNames.Select(page.FindName).OfType<WebBrowser>().FirstOrDefault();
            if (browser == null) Console.WriteLine("no web browser on this page");
            else browser.Navigate(new Uri(href, UriKind.RelativeOrAbsolute));
        }

        private static void AppBar(string text)
        {
            var button = CurrentPage?.ApplicationBar?.Buttons.OfType<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == text);
            if (button == null) Console.WriteLine("no app bar button " + text);
            else button.Press();
        }

        private static void RunAgent(XElement entry)
        {
            var task = ScheduledActionService.GetActions<PeriodicTask>().FirstOrDefault();
            if (task == null || entry == null)
            {
                Console.WriteLine("[agent] no periodic task registered");
                return;
            }
            var type = Assembly.Load((string)entry.Attribute("Source")).GetType((string)entry.Attribute("Type"));
            var agent = (ScheduledTaskAgent)Activator.CreateInstance(type);
            agent.Completed += (s, e) => Console.WriteLine("[agent] " + task.Name + " completed");
            agent.Invoke(task);
        }
    }
}
