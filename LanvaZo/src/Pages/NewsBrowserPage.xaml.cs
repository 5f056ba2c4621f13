/*
 * Hosts a WebBrowser that shows the article passed in the url query value. It prefers a copy saved
 * in isolated storage as PreGet/<MD5 of url>.html. The Navigating handler rewrites links: links on
 * the article's host get the session id appended as tomesid, GoTonav?id= links are resolved
 * against the tab list in DataService, and getImage? links are redirected to their url= value.
 * _lastUrl and _lastHttpUrl track the current address and the last plain http address. They
 * survive tombstoning through page State and feed reload, relative-link resolution and the
 * opened-news log.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Navigation;
using LanvaZo.BLL;
using LanvaZo.Framework.Helpers;
using LanvaZo.Model;
using Microsoft.Phone.Controls;

namespace LanvaZo.Pages
{
    public partial class NewsBrowserPage : PhoneApplicationPage
    {
        /// <summary>
        /// The decoded article address from the query. The back button compares the browser source
        /// against it with tomesid appended.
        /// </summary>
        private string _defaultUrl;
        /// <summary>
        /// Every address the browser starts to navigate to, including rewritten tomesid addresses
        /// and local .html files.
        /// </summary>
        private Uri _lastUrl;
        /// <summary>
        /// The last absolute http address without tomesid. It is the base for resolving relative
        /// links and the URL logged to OpenedNews.
        /// </summary>
        private Uri _lastHttpUrl;

        public NewsBrowserPage()
        {
            InitializeComponent();
            // Relative URIs such as <hash>.html resolve inside the PreGet isolated storage folder,
            // where LoadCache also copies the stylesheet.
            NewsWebBrowser.Base = "PreGet";
        }

        /// <summary>
        /// Saving both addresses in State lets a page rebuilt after tombstoning resume the last
        /// page instead of reopening the original article.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            State["LastUrl"] = _lastUrl;
            State["LastHttpUrl"] = _lastHttpUrl;
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            object url;
            if (State.TryGetValue("LastUrl", out url))
            {
                _lastUrl = url as Uri;
            }
            if (State.TryGetValue("LastHttpUrl", out url))
            {
                _lastHttpUrl = url as Uri;
            }

            base.OnNavigatedTo(e);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // When an address was restored, the query is ignored. An address containing id=140
            // sends the page back instead of being reloaded.
            if (_lastUrl != null)
            {
                if (_lastUrl.ToString().Contains("id=140")) NavigationService.GoBack();
                else NewsWebBrowser.Navigate(_lastUrl);

                return;
            }
            if (NavigationContext.QueryString.Count > 0)
            {
                // Reverses the caller's & to ^ substitution, e.g. ?a=1^b=2 becomes ?a=1&b=2.
                _defaultUrl = NavigationContext.QueryString["url"].Replace("^", "&");
                _lastHttpUrl = new Uri(_defaultUrl);

                var isolatedStorageHelper = new Framework.IsolatedStorageHelper();
                // The cache file name is the hash of the decoded URL, so one address always maps
                // to one file. If that file exists, the relative URI loads it from PreGet;
                // otherwise the live address is opened.
                var path = Framework.Helpers.MD5Helper.GetMd5String(_defaultUrl);
                if (isolatedStorageHelper.FileExists(@"PreGet\" + path + @".html")) NewsWebBrowser.Navigate(new Uri(path + @".html", UriKind.Relative));
                else NewsWebBrowser.Navigate(new Uri(_defaultUrl, UriKind.RelativeOrAbsolute));
            }
        }

        private void NewsWebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            LoadingProgressBar.Height = 0;
            // Every completed navigation, including tomesid redirects and local files, appends an
            // entry, so one article can log several. _lastHttpUrl must be set by now or ToString
            // throws.
            DataService.GetInstance().RootModel.OpenedNews.Add(new Opened
            {
                Url = _lastHttpUrl.ToString(),
                Time = DateTime.Now
            });
        }

        private void NewsWebBrowser_Navigating(object sender, Microsoft.Phone.Controls.NavigatingEventArgs e)
        {
            // Store Last Url
            _lastUrl = e.Uri;

            // If it's Http Url, Store It.
            if (e.Uri.ToString().StartsWith("http") && !e.Uri.ToString().Contains("tomesid")) _lastHttpUrl = e.Uri;

            LoadingProgressBar.Height = 8;

            // Applies only to links on the article's host that have no tomesid yet and are not
            // .html, GoTonav, getImage or sina links. The tomesid appended below makes the
            // re-issued navigation fail this test, which stops the rewrite from repeating.
            if (!e.Uri.ToString().Contains("tomesid") && !e.Uri.ToString().Contains(".html") && !e.Uri.ToString().Contains("GoTonav?id=") && !e.Uri.ToString().Contains("getImage?") && !e.Uri.ToString().Contains("sina") && IsArticleSite(e.Uri))
            {
                if (e.Uri.ToString().StartsWith("http"))
                {
                    if (e.Uri.ToString().Contains("?"))
                    {
                        // When the major OS version is 0, or the URL lacks submitblog=1, the
                        // original navigation is cancelled and replaced. Otherwise it is left to
                        // continue and a second navigation with tomesid is started as well.
                        if (Environment.OSVersion.Version.Major == 0 || !e.Uri.ToString().Contains("submitblog=1"))
                        {
                            e.Cancel = true;
                            NewsWebBrowser.Navigate(new Uri(e.Uri.ToString() + "&tomesid=" + ConfigService.GetInstance().Config.SessionId, UriKind.Absolute));
                        }
                        else NewsWebBrowser.Navigate(new Uri(e.Uri.ToString() + "&tomesid=" + ConfigService.GetInstance().Config.SessionId, UriKind.Absolute));
                    }
                    else
                    {
                        e.Cancel = true;
                        NewsWebBrowser.Navigate(new Uri(e.Uri.ToString() + "?tomesid=" + ConfigService.GetInstance().Config.SessionId, UriKind.RelativeOrAbsolute));
                    }
                }
                else
                {
                    string currentUrl;
                    if (e.Uri.ToString().StartsWith("/")) currentUrl = @"http://" + _lastHttpUrl.Host + e.Uri.ToString();
                    else currentUrl = _lastHttpUrl.ToString().Substring(0, _lastHttpUrl.ToString().LastIndexOf("/") + 1) + e.Uri.ToString();

                    if (currentUrl.Contains("?"))
                    {
                        e.Cancel = true;
                        NewsWebBrowser.Navigate(new Uri(currentUrl + "&tomesid=" + ConfigService.GetInstance().Config.SessionId, UriKind.RelativeOrAbsolute));
                    }
                    else
                    {
                        e.Cancel = true;
                        NewsWebBrowser.Navigate(new Uri(currentUrl + "?tomesid=" + ConfigService.GetInstance().Config.SessionId, UriKind.RelativeOrAbsolute));
                    }
                }
            }
            else if (e.Uri.ToString().Contains("GoTonav?id="))
            {
                var uri = e.Uri.ToString();
                // Skips the four characters ?id= to leave the id, e.g. GoTonav?id=12 gives 12,
                // which is compared with each tab Id as text.
                var sub = uri.Substring(uri.IndexOf("?") + 4, uri.Length - uri.IndexOf("?") - 4);
                var dataService = DataService.GetInstance();
                var find = false;
                // Type 0 goes back without cancelling the navigation. Types 1 and 2 open the tab's
                // Url, and type 2 also appends the Cellid set by GetLocation. Type 3 goes back. An
                // id with no matching tab, or with another Type, is cancelled and goes back.
                for (var i = 0; i < dataService.RootModel.TabItems.Count; i++)
                {
                    if (dataService.RootModel.TabItems[i].Id.ToString() == sub)
                    {
                        // Type = 0 Go Back
                        if (dataService.RootModel.TabItems[i].Type == 0)
                        {
                            find = true;
                            NavigationService.GoBack();
                        }
                        // Type = 1 Http Url
                        else if (dataService.RootModel.TabItems[i].Type == 1)
                        {
                            e.Cancel = true;
                            find = true;
                            NewsWebBrowser.Navigate(new Uri(dataService.RootModel.TabItems[i].Url));
                        }
                        // Type = 2 Query String
                        else if (dataService.RootModel.TabItems[i].Type == 2)
                        {
                            e.Cancel = true;
                            find = true;
                            NewsWebBrowser.Navigate(new Uri(dataService.RootModel.TabItems[i].Url + @"?cellid=" + ConfigService.GetInstance().Config.Cellid));
                        }
                        // Type = 3 Add Topic Page
                        else if (dataService.RootModel.TabItems[i].Type == 3)
                        {
                            e.Cancel = true;
                            find = true;
                            NavigationService.GoBack();
                        }
                        if (find) break;
                    }
                }

                if (!find)
                {
                    e.Cancel = true;
                    NavigationService.GoBack();
                }
            }
            else if (e.Uri.ToString().Contains("getImage?"))
            {
                var url = (e.Uri.ToString()).Substring((e.Uri.ToString()).IndexOf("url=") + 4, (e.Uri.ToString()).Length - (e.Uri.ToString()).IndexOf("url=") - 4);
                e.Cancel = true;
                NewsWebBrowser.Navigate(new Uri(url, UriKind.RelativeOrAbsolute));
            }
        }

        // The session id is only for the site of the opened article; a link to another site goes there without it.
        private bool IsArticleSite(Uri uri)
        {
            // Resolving against _lastHttpUrl makes relative links count as same-host. The url
            // query value is read again on each call, so it must be present.
            return new Uri(_lastHttpUrl, uri).Host == new Uri(NavigationContext.QueryString["url"].Replace("^", "&")).Host;
        }

        /// <summary>
        /// After each load, the injected script sets target to _self on every anchor whose target
        /// starts with _blank. Those links then open in this browser and pass through Navigating.
        /// Script errors are swallowed.
        /// </summary>
        private void NewsWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                // Add Event
                NewsWebBrowser.InvokeScript("eval", @"
                    window.ScanTelTag=function(elem)
                    {
	                    if(elem.getAttribute('target') != null && elem.getAttribute('target').indexOf('_blank') == 0)
	                    {
		                    elem.setAttribute('target','_self');
	                    }
                    }

                    window.Initialize = function()
                    {
	                    var elems = document.getElementsByTagName('a');
	                    for(var i = 0;i<elems.length;i++)
		                    ScanTelTag(elems[i]);
                    }");

                NewsWebBrowser.InvokeScript("Initialize");
            }
            catch (Exception) { }
        }

        private void btnGoBack_Click(object sender, EventArgs e)
        {
            // OnNavigatedFrom always writes LastUrl, so once the page has been left it goes
            // straight back here.
            if (State.ContainsKey("LastUrl"))
            {
                NavigationService.GoBack();
                return;
            }
            if (NewsWebBrowser.Source != null)
            {
                // Outside the article's first address and gzh.aspx, TabId=613 or cached .html
                // pages, it steps back through browser history. It does this by loading a page
                // whose onLoad calls history.go, with -2 when the major OS version is 0 and -1
                // otherwise. On those excluded addresses, the page goes back when it can.
                if (!NewsWebBrowser.Source.ToString().Contains("gzh.aspx") && !NewsWebBrowser.Source.ToString().Contains("TabId=613") && !NewsWebBrowser.Source.ToString().Contains(".html") && NewsWebBrowser.Source.ToString() != _defaultUrl + @"&tomesid=" + ConfigService.GetInstance().Config.SessionId)
                {
                    try
                    {
                        if (Environment.OSVersion.Version.Major == 0)
                            NewsWebBrowser.NavigateToString(@"<html><body onLoad=""history.go(-2);""></body></html>");
                        else NewsWebBrowser.NavigateToString(@"<html><body onLoad=""history.go(-1);""></body></html>");
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                }
            }
            else
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Reloads the last address the browser started to load, which may be a tomesid address
            // or a local file.
            NewsWebBrowser.Navigate(_lastUrl);
        }

        public string UrlEncode(string str, Encoding e)
        {
            if (str == null) return null;

            var bytes = e.GetBytes(str);
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
    }
}
