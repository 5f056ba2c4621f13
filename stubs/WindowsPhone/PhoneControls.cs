// Stand-in for the phone's own controls (Microsoft.Phone.Controls and the phone toolkit): WebBrowser, which raises
// Navigating, Navigated and LoadCompleted but fetches and renders nothing (no script engine either), Pivot,
// LongListSelector over groups, and PerformanceProgressBar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class NavigatingEventArgs : EventArgs
    {
        public NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }

        public bool Cancel { get; set; }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public class WebBrowser : Control
    {
        public string Base { get; set; }

        public bool IsScriptEnabled { get; set; }

        public Uri Source { get; set; }

        public event EventHandler<NavigatingEventArgs> Navigating;

        public event EventHandler<NavigationEventArgs> Navigated;

        public event LoadCompletedEventHandler LoadCompleted;

        public void Navigate(Uri uri)
        {
            var navigating = new NavigatingEventArgs(uri);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel) return;
            Source = uri;
            var args = new NavigationEventArgs(null, uri, NavigationMode.New);
            Navigated?.Invoke(this, args);
            LoadCompleted?.Invoke(this, args);
        }

        public void NavigateToString(string html)
        {
            var args = new NavigationEventArgs(null, null, NavigationMode.New);
            Navigated?.Invoke(this, args);
            LoadCompleted?.Invoke(this, args);
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            return null;
        }
    }

    public class Pivot : Selector
    {
    }

    /// <summary>Its ItemsSource holds groups; selection counts the items of all groups in turn.</summary>
    public class LongListSelector : Selector
    {
        public override IList<object> Items
        {
            get { return base.Items.SelectMany(g => ((IEnumerable)g).Cast<object>()).ToList(); }
        }
    }

    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }
}
