// Stand-in for the phone's page navigation (System.Windows.Navigation, Microsoft.Phone.Controls): the frame finds
// a page by its XAML path in the app assembly without regard to case, creates it, fills its query string, calls
// OnNavigatedFrom/OnNavigatedTo, raises Navigated and then the page's Loaded; GoBack returns to the same page
// instance with its State. As on the phone, a navigation runs after the calling handler returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }

        public object Content { get; }

        public Uri Uri { get; }

        public NavigationMode NavigationMode { get; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        internal Uri Source { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        /// <summary>
        /// Values are kept as live objects and never serialized, so a value the phone could not
        /// serialize when tombstoning goes unnoticed here.
        /// </summary>
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();

        public IApplicationBar ApplicationBar { get; set; }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<PhoneApplicationPage> pages = new List<PhoneApplicationPage>();

        public event NavigatedEventHandler Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack
        {
            get { return pages.Count > 1; }
        }

        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("Cannot go back when CanGoBack is false.");
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var from = pages.Last();
                pages.Remove(from);
                Show(from, pages.Last(), NavigationMode.Back);
            });
        }

        /// <summary>Host-facing: the app is sent away (tombstoned); the page on top hears OnNavigatedFrom.</summary>
        public void Deactivate()
        {
            var page = pages.LastOrDefault();
            page?.NavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/"), NavigationMode.New));
        }

        /// <summary>Host-facing: back after tombstoning; the page on top is made anew with the State it kept.</summary>
        public void Activate()
        {
            var old = pages.LastOrDefault();
            if (old == null) return;
            var page = CreatePage(old.GetType(), old.Source);
            page.State = old.State;
            pages[pages.Count - 1] = page;
            Show(null, page, NavigationMode.Back);
        }

        private void NavigateNow(Uri source)
        {
            string uri = source.OriginalString;
            int q = uri.IndexOf('?');
            var type = FindPageType(q < 0 ? uri : uri.Substring(0, q));
            if (type == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(source, new InvalidOperationException("No XAML was found at the location '" + uri + "'.")));
                return;
            }
            var page = CreatePage(type, source);
            var from = pages.LastOrDefault();
            pages.Add(page);
            Show(from, page, NavigationMode.New);
        }

        private PhoneApplicationPage CreatePage(Type type, Uri source)
        {
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            string uri = source.OriginalString;
            int q = uri.IndexOf('?');
            var query = new Dictionary<string, string>();
            if (q >= 0)
            {
                foreach (string pair in uri.Substring(q + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    // Keys and values are kept as written, with no percent-decoding, unlike the
                    // phone, which unescapes them; for example "?q=a%20b" gives "a%20b". A pair
                    // without '=' is dropped.
                    if (eq >= 0) query[pair.Substring(0, eq)] = pair.Substring(eq + 1);
                }
            }
            page.NavigationContext = new NavigationContext(query);
            page.NavigationService = new NavigationService(this);
            page.Source = source;
            return page;
        }

        private void Show(PhoneApplicationPage from, PhoneApplicationPage to, NavigationMode mode)
        {
            var args = new NavigationEventArgs(to, to.Source, mode);
            from?.NavigatedFrom(args);
            Content = to;
            to.NavigatedTo(args);
            Navigated?.Invoke(this, args);
            to.RaiseLoaded();
        }

        private static Type FindPageType(string path)
        {
            var assembly = Application.Current.GetType().Assembly;
            using (var stream = Application.OpenResource(assembly, path))
            {
                if (stream == null) return null;
                var cls = (string)XDocument.Load(stream).Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
                return cls == null ? null : assembly.GetType(cls);
            }
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }
}
