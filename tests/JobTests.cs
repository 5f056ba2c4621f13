/*
 * Drives the app end to end through the Phone host helper, with one xunit test for each job:
 * launch with cached state, the home screen, the heartbeat, page preloading, pictures, weather,
 * the news lists, the browser page, leaving and coming back, the background agent, and failures.
 * Tests start with Phone.Install and then call Phone.Start, Phone.Launch or Phone.NewRun. They
 * read results back through the app's singletons (ConfigService, DataService, ViewModelLocator),
 * through the isolated store, and through Phone.Output, where server requests, message boxes and
 * tile updates appear as text lines. UI objects are read inside Phone.Ui, and work that finishes
 * later is awaited with Phone.WaitFor and a label naming what is awaited. Tests that change
 * Phone.DataFile, PHONE_LOCATION or http_proxy reset them in finally blocks, so the tests that run
 * later see them unchanged.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using LanvaZo.BLL;
using LanvaZo.Framework;
using LanvaZo.Framework.Helpers;
using LanvaZo.Model;
using LanvaZo.Pages;
using LanvaZo.ViewModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

namespace LanvaZo.Tests
{
    /// <summary>One test for each job the app does, through the app as the phone joins it.</summary>
    public class JobTests
    {
        [Fact]
        public void Launch_CreatesDatabaseOnceLoadsCacheCopiesStylesheetAndTakesLocation()
        {
            Phone.Install();
            // The Config is written to the settings before the run, so the first assert below
            // shows that the launch read the cached SessionId back from the store.
            new IsolatedStorageHelper().SetSetting("Config", new Config { SessionId = "cached" });
            Phone.NewRun();
            // The position is given as 39.9,116.4. The Cellid asserted below holds the two numbers
            // swapped, 116.4,39.9, followed by two empty fields.
            Environment.SetEnvironmentVariable("PHONE_LOCATION", "39.9,116.4");
            try
            {
                Phone.Launch();
                Assert.Equal("cached", ConfigService.GetInstance().Config.SessionId);
                Assert.Equal("116.4,39.9,,", ConfigService.GetInstance().Config.Cellid);
                Assert.True(Phone.StoreHas("PreGet/Portals/_default/Skins/Wap/Wap30.css"));
                // One row after the first launch shows that the database was created and given its
                // single entry.
                Assert.Single(DatabaseRows());

                // A second run with no location gives a Cellid of three empty fields. The database
                // still holds exactly one row with Id 1 and AppVersion 1.1, so the second launch
                // neither added a row nor recreated the file.
                Phone.NewRun();
                Environment.SetEnvironmentVariable("PHONE_LOCATION", null);
                Phone.Launch();
                Assert.Equal(",,,", ConfigService.GetInstance().Config.Cellid);
                var row = Assert.Single(DatabaseRows());
                Assert.Equal("1", row.Element("Id").Value);
                Assert.Equal("1.1", row.Element("AppVersion").Value);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_LOCATION", null);
            }
        }

        /// <summary>
        /// Reads the database file straight from the isolated store. The stub DataContext writes
        /// each table as XML with one row element per entity, so the row descendants are the
        /// entities of every table.
        /// </summary>
        private static XElement[] DatabaseRows()
        {
            using (var file = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("Lannolin.sdf", FileMode.Open, FileAccess.Read))
                return XElement.Load(file).Descendants("row").ToArray();
        }

        [Fact]
        public void HomeScreen_RegistersThenShowsTabsPicturesWeatherAndStartsServices()
        {
            Phone.Install();
            Phone.Start();
            Assert.Contains("news server: reg", Phone.Output);
            Assert.IsType<MainPage>(Phone.Page<MainPage>());
            // The pictures arrive after the page is shown, so their count is waited for. The lists
            // checked next are read inside Phone.Ui because the controls belong to the dispatcher
            // thread.
            Phone.WaitFor(() => Phone.Find<ListBox>("lstPictures").Items.Count == 3, "pictures listed");
            var attention = Phone.Ui(() => Phone.Find<ListBox>("lstAttention").Items.Cast<NewsItem>().Select(n => n.Title).ToList());
            Assert.Equal(6, attention.Count);
            Assert.Equal("全市地铁新线今日开通运营", attention[0]);
            Assert.Equal(6, Phone.Ui(() => Phone.Find<ListBox>("lstHotNews").Items.Count));
            Assert.Equal("关注设置", Phone.Ui(() => ((NewsItem)Phone.Find<ListBox>("lstOther").Items.Last()).Title));
            Assert.Equal("北京", Phone.Ui(() => Phone.Find<TextBlock>("txtWeatherCity").Text));
            // The periodic task that is found under this name shows that the background services
            // were started along with the home screen.
            Assert.NotNull(ScheduledActionService.Find(WallBulletin.PeriodicTaskName));
            Assert.True(App.IsNewsPage);
        }

        [Fact]
        public void HeartBeat_MergesNewHeadlinesReportsOpenedAndUpdatesTile()
        {
            Phone.Install();
            Phone.Start();
            string original = File.ReadAllText(Phone.DataFile);
            try
            {
                // Inserts one extra item at the start of msgs in the served data. Its date,
                // 201512141200, is the stamp awaited below, and its top is 0. The original file is
                // written back in finally.
                File.WriteAllText(Phone.DataFile, original.Replace("<msgs>",
                    "<msgs><item tid=\"130\" title=\"新的头条\" url=\"http://m.newsportal.example/news/9001.html\" img=\"\" tc=\"\" date=\"201512141200\" top=\"0\"><![CDATA[<p>new</p>]]></item>"));
                // One record of an opened page lies a minute in the past and one lies five minutes
                // ahead. The asserts below show that the past one is reported and dropped, while
                // the future one stays in OpenedNews.
                var opened = new Opened { Url = "http://m.newsportal.example/news/1003.html", Time = DateTime.Now.AddMinutes(-1) };
                var later = new Opened { Url = "http://m.newsportal.example/news/1004.html", Time = DateTime.Now.AddMinutes(5) };
                Phone.Ui(() =>
                {
                    DataService.GetInstance().RootModel.OpenedNews.Add(opened);
                    DataService.GetInstance().RootModel.OpenedNews.Add(later);
                    // NextSpan is set to 0 before the heartbeat starts. The reply then sets it to
                    // 5, the value of the served heartbeatspan.
                    ConfigService.GetInstance().Config.NextSpan = "0";
                    HeartBeat.StartService();
                });
                Phone.WaitFor(() => ConfigService.GetInstance().Config.MsgsTamp == "201512141200", "heartbeat reply");
                var attention = DataService.GetInstance().RootModel.PanoramaItems[0].NewsItems;
                // The new headline lands at index 2, behind the two items with Top 1, which keep
                // the first places.
                Assert.Equal("新的头条", attention[2].Title);
                Assert.Equal(2, attention.Take(2).Count(n => n.Top == 1));
                Assert.Contains("opened http://m.newsportal.example/news/1003.html", Phone.Output);
                Assert.Equal(new[] { later }, DataService.GetInstance().RootModel.OpenedNews);
                Assert.Contains("[tile] melnoren | back: 重点新闻 | 年末购物季 全场优惠", Phone.Output);
                Assert.Equal("5", ConfigService.GetInstance().Config.NextSpan);
            }
            finally
            {
                File.WriteAllText(Phone.DataFile, original);
            }
        }

        [Fact]
        public void PagePreloading_StoresPagesThatTheBrowserOpensFromTheStore()
        {
            Phone.Install();
            Phone.Start();
            string url = "http://m.newsportal.example/news/2002.html";
            // A preloaded page is stored under PreGet with the MD5 of its URL as its file name.
            // The browser page then shows that stored file, so its Source is the relative name and
            // not the URL.
            Phone.WaitFor(() => Phone.StoreHas("PreGet\\" + MD5Helper.GetMd5String(url) + ".html"), "preloaded page");
            Phone.Navigate("/Pages/NewsBrowserPage.xaml?url=" + url);
            Assert.Equal(MD5Helper.GetMd5String(url) + ".html", Phone.Ui(() => Phone.Find<WebBrowser>("NewsWebBrowser").Source.ToString()));
        }

        [Fact]
        public void Pictures_DownloadedCachedAndShownOnTheDetailPage()
        {
            Phone.Install();
            Phone.Start();
            var pictures = DataService.GetInstance().RootModel.Pictures.Pictures;
            Assert.Equal(new[] { "灯会布展", "江边晨雾", "雪后故宫" }, pictures.Select(p => p.Title));
            // Previews must be both loaded into memory (IsoPbitmap) and present in the store. The
            // full pictures are awaited separately in the shared transfers folder.
            Phone.WaitFor(() => pictures.All(p => p.IsoPbitmap != null && Phone.StoreHas("shared/transfers/Pictures/Pimg/" + p.IsoPimg)), "previews");
            Phone.WaitFor(() => pictures.All(p => Phone.StoreHas("shared/transfers/Pictures/Img/" + p.IsoImg)), "transferred pictures");

            // Selecting picture 1 in the list turns the pivot to it and loads its full bitmap.
            // Each press on the pivot toggles ShowTxt: the first press gives 0 and the second
            // gives 1.
            Phone.Select("lstPictures", 1);
            var pivot = Phone.Find<Pivot>("PivotMain");
            Assert.Equal(1, Phone.Ui(() => pivot.SelectedIndex));
            Assert.NotNull(pictures[1].IsoBitmap);
            Phone.Ui(() => pivot.Press());
            Assert.Equal(0, pictures[1].ShowTxt);
            Phone.Ui(() => pivot.Press());
            Assert.Equal(1, pictures[1].ShowTxt);

            // Turning the pivot to item 2 loads that picture's bitmap and saves it under
            // Pictures\Img, a folder apart from the transferred copy under shared/transfers.
            Phone.Select("PivotMain", 2);
            Assert.NotNull(pictures[2].IsoBitmap);
            Phone.WaitFor(() => Phone.StoreHas(@"Pictures\Img\" + pictures[2].IsoImg), "detail picture saved");
        }

        [Fact]
        public void Weather_ShowsTodayAndWeekAndChoosingACityFetchesItsWeather()
        {
            Phone.Install();
            Phone.Start();
            Phone.Tap("WeatherPanel");
            Assert.IsType<WeatherPage>(Phone.Page<WeatherPage>());
            Assert.Equal("北京", Phone.Ui(() => Phone.Find<TextBlock>("txtCity").Text));
            Assert.Equal("紫外线  弱", Phone.Ui(() => Phone.Find<TextBlock>("txtRadiation").Text));
            Assert.Equal(3, Phone.Ui(() => Phone.Find<ListBox>("lstWeek").Items.Count));
            var weatherPage = Phone.Page<WeatherPage>();

            // Tapping the city name shows the city list. Choosing index 2 keeps the same
            // WeatherPage instance and fetches that city's weather, so txtCity, txtDegree and the
            // stored CityId all change.
            Phone.Tap("txtCity");
            var cities = Phone.Ui(() => Phone.Find<LongListSelector>("citiesListGroups").Items.Cast<City>().Select(c => c.Name).ToList());
            Assert.Equal(new[] { "北京", "广州", "上海", "深圳" }, cities);
            Phone.Select("citiesListGroups", 2);
            Assert.Same(weatherPage, Phone.Page<WeatherPage>());
            Phone.WaitFor(() => Phone.Find<TextBlock>("txtCity").Text == "上海", "Shanghai weather");
            Assert.Equal("4/10度", Phone.Ui(() => Phone.Find<TextBlock>("txtDegree").Text));
            Assert.Equal("101020100", ConfigService.GetInstance().Config.CityId);
        }

        [Fact]
        public void NewsLists_TappingAHeadlineMarksItReadAndOpensIt()
        {
            Phone.Install();
            Phone.Start();
            Phone.Tap("txtMoreHotNews");
            Assert.Equal(6, Phone.Ui(() => Phone.Find<ListBox>("HotNewsListBox").Items.Count));
            var item = Phone.Ui(() => (NewsItem)Phone.Find<ListBox>("HotNewsListBox").Items[0]);
            // Selecting the first hot-news item marks it read, sets its Top to 0 and opens
            // NewsBrowserPage with the item's Url in the query string.
            Phone.Select("HotNewsListBox", 0);
            Assert.True(item.IsRead);
            Assert.Equal(0, item.Top);
            Assert.Equal(item.Url, Phone.Page<NewsBrowserPage>().NavigationContext.QueryString["url"]);
            Assert.Contains(item, ViewModelLocator.MainStatic.TabHotNews.NewsItems2);
            Assert.Equal("http://img.newsportal.example/news/2001.jpg", item.Img);

            // Two GoBack calls leave the browser page and then the hot-news list, which returns to
            // the home screen where txtMoreAttention is tapped.
            Phone.Ui(() => Phone.Frame.GoBack());
            Phone.Ui(() => Phone.Frame.GoBack());
            Phone.Tap("txtMoreAttention");
            Assert.IsType<AttentionListPage>(Phone.Page<AttentionListPage>());
            // Index 3 is selected twice, with a GoBack in between, to check that the same headline
            // opens the browser each time.
            Phone.Select("HotNewsListBox", 3);
            Assert.Equal("http://m.newsportal.example/news/1004.html", Phone.Page<NewsBrowserPage>().NavigationContext.QueryString["url"]);
            Phone.Ui(() => Phone.Frame.GoBack());
            Phone.Select("HotNewsListBox", 3);
            Assert.IsType<NewsBrowserPage>(Phone.Page<NewsBrowserPage>());
        }

        [Fact]
        public void BrowserPage_AddsSessionRewritesLinksRecordsOpenedAndKeepsUrlAcrossTombstoning()
        {
            Phone.Install();
            Phone.Start();
            string sid = ConfigService.GetInstance().Config.SessionId;
            // The query uses ^ in place of &. The page turns it back into & and appends tomesid
            // with the session id. The opened record keeps the URL without tomesid.
            Phone.Navigate("/Pages/NewsBrowserPage.xaml?url=http://m.newsportal.example/a/b.aspx?x=1^y=2");
            var browser = Phone.Find<WebBrowser>("NewsWebBrowser");
            Func<string> source = () => Phone.Ui(() => browser.Source.ToString());
            Assert.Equal("http://m.newsportal.example/a/b.aspx?x=1&y=2&tomesid=" + sid, source());
            Assert.Equal("http://m.newsportal.example/a/b.aspx?x=1&y=2", DataService.GetInstance().RootModel.OpenedNews.Last().Url);

            Phone.Ui(() => browser.Navigate(new Uri("c.aspx", UriKind.Relative)));
            Assert.Equal("http://m.newsportal.example/a/c.aspx?tomesid=" + sid, source());
            Phone.Ui(() => browser.Navigate(new Uri("/d.aspx?k=v", UriKind.Relative)));
            Assert.Equal("http://m.newsportal.example/d.aspx?k=v&tomesid=" + sid, source());
            Phone.Ui(() => browser.Navigate(new Uri("http://m.newsportal.example/GoTonav?id=150")));
            Assert.Equal("http://m.newsportal.example/zx.aspx?tomesid=" + sid, source());
            Phone.Ui(() => browser.Navigate(new Uri("http://m.newsportal.example/GoTonav?id=160")));
            Assert.Equal("http://m.newsportal.example/city.aspx?cellid=,,,&tomesid=" + sid, source());
            Phone.Ui(() => browser.Navigate(new Uri("http://other.example/e.aspx?k=v")));
            Assert.Equal("http://other.example/e.aspx?k=v", source());
            Phone.Ui(() => browser.Navigate(new Uri("http://m.newsportal.example/getImage?url=http://img.newsportal.example/x.jpg")));
            Assert.Equal("http://img.newsportal.example/x.jpg", source());

            // Deactivating and then reactivating in this order rebuilds the page. The new
            // WebBrowser must come back to the last URL, which is the image.
            Phone.Ui(() =>
            {
                Phone.Frame.Deactivate();
                Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseDeactivated();
                Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseActivated(false);
                Phone.Frame.Activate();
            });
            var restored = Phone.Find<WebBrowser>("NewsWebBrowser");
            Assert.NotSame(browser, restored);
            Assert.Equal("http://img.newsportal.example/x.jpg", Phone.Ui(() => restored.Source.ToString()));

            Phone.Ui(() => Phone.Page<NewsBrowserPage>().ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().First(b => b.Text == "back").Press());
            // An empty Phone.Ui round trip lets the work queued by the back button run before the
            // page is checked.
            Phone.Ui(() => { });
            Assert.IsType<MainPage>(Phone.Page<MainPage>());
        }

        [Fact]
        public void LeavingAndComingBack_SavesStateThatTheNextRunReadsBack()
        {
            Phone.Install();
            Phone.Start();
            string sid = ConfigService.GetInstance().Config.SessionId;
            Phone.Ui(() => DataService.GetInstance().RootModel.OpenedNews.Add(new Opened { Url = "http://m.newsportal.example/news/1001.html", Time = DateTime.Now }));
            // Deactivation saves state. Launch(false) in the next run reads it back: the session,
            // 12 news items, 3 pictures, the weather city and the single opened record.
            Phone.Ui(() => PhoneApplicationService.Current.RaiseDeactivated());

            Phone.NewRun();
            Phone.Launch(false);
            var root = DataService.GetInstance().RootModel;
            Assert.Equal(sid, ConfigService.GetInstance().Config.SessionId);
            Assert.Equal(12, root.NewsItems.Count);
            Assert.Equal(3, root.PictureItems.Count);
            Assert.Equal("北京", root.WeatherItems.TodayWeather.City);
            Assert.Equal("http://m.newsportal.example/news/1001.html", root.OpenedNews.Single().Url);

            // After Closing, a normal Start logs in with the saved msgstamp 201512140930, whereas
            // the first start in the home-screen test sends reg.
            Phone.Ui(() => PhoneApplicationService.Current.RaiseClosing());
            Phone.NewRun();
            Phone.Start();
            Assert.Contains("news server: login msgstamp=201512140930", Phone.Output);
            Assert.Equal(6, Phone.Ui(() => Phone.Find<ListBox>("lstAttention").Items.Count));
        }

        [Fact]
        public void BackgroundAgent_ShowsTheNewestBulletinOnTheTileBack()
        {
            Phone.Install();
            Phone.Start();
            var task = ScheduledActionService.Find(WallBulletin.PeriodicTaskName) as ScheduledTask;
            bool completed = false;
            // Each run builds a new agent on the UI thread and sets completed once the agent
            // raises Completed.
            Action run = () => Phone.Ui(() =>
            {
                var agent = new PridaTro.ScheduledAgent();
                agent.Completed += (s, e) => completed = true;
                agent.Invoke(task);
            });
            run();
            Phone.WaitFor(() => completed, "agent run");
            Assert.Contains("[tile] 资讯 | back: 资讯快报 | 地铁新线开通首日客流突破十万人次", Phone.Output);
            Assert.Contains("news server: kb sessionid=" + ConfigService.GetInstance().Config.SessionId, Phone.Output);

            // with no server the run still ends
            completed = false;
            // With http_proxy pointing at a closed port, every request fails. The agent must still
            // raise Completed, and the proxy is restored in finally.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Phone.ClosedPort());
            try
            {
                run();
                Phone.WaitFor(() => completed, "agent run without a server");
            }
            finally
            {
                Environment.SetEnvironmentVariable("http_proxy", Phone.Proxy);
            }
        }

        [Fact]
        public void Failures_NoServerOrABrokenReplyShowTheAppsMessageAndTheAppGoesOn()
        {
            var hanging = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            Phone.Install();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Phone.ClosedPort());
            try
            {
                // With the proxy at a closed port, the login, pictures and weather requests each
                // show their own network message. The weather page still opens afterwards.
                Phone.Start(false);
                Phone.WaitFor(() => Phone.Output.Contains("[message box] 抱歉！ 无法获取最新信息，请检查您的网络连接"), "login failure message");
                Phone.WaitFor(() => Phone.Output.Contains("[message box] 抱歉！ 无法获取图集信息，请检查您的网络连接"), "pictures failure message");
                Phone.Ui(() => Weather.StartRequest("101020100"));
                Phone.WaitFor(() => Phone.Output.Contains("[message box] 抱歉！ 无法获取天气信息，请检查您的网络连接"), "weather failure message");
                Phone.Tap("WeatherPanel");
                Assert.IsType<WeatherPage>(Phone.Page<WeatherPage>());

                // a server that never answers: the request fails at its timeout
                hanging.Start();
                Environment.SetEnvironmentVariable("http_proxy", "http://" + hanging.LocalEndpoint);
                bool failed = false;
                Phone.Ui(() => new WebClientMaker().StartWithPostAndTimeout(ConfigService.GetInstance().Config.RequestUrl, TimeSpan.FromSeconds(1), e => { }, () => failed = true, ""));
                Phone.WaitFor(() => failed, "timeout of an unanswered request");
            }
            finally
            {
                hanging.Stop();
                Environment.SetEnvironmentVariable("http_proxy", Phone.Proxy);
            }

            string original = File.ReadAllText(Phone.DataFile);
            try
            {
                // Cutting heartbeatspan down to a single value breaks the reply. The app shows the
                // news failure message and leaves TabAttention null, but the hot-news list page
                // still opens.
                File.WriteAllText(Phone.DataFile, original.Replace("heartbeatspan=\"5,5\"", "heartbeatspan=\"5\""));
                Phone.Install();
                Phone.Start(false);
                Phone.WaitFor(() => Phone.Output.Contains("无法获取最新信息"), "broken reply message");
                Assert.Null(ViewModelLocator.MainStatic.TabAttention);
                Phone.Tap("txtMoreHotNews");
                Assert.IsType<NewsListPage>(Phone.Page<NewsListPage>());

                // Splitting on the message text gives one more piece than the number of times it
                // was shown, for example 3 pieces for 2 messages. ParsePreGet with ret 0 must
                // raise that count by one.
                int shown = Phone.Output.Split("无法获取最新信息").Length;
                PreGet.ParsePreGet("<response ret=\"0\" />");
                Phone.WaitFor(() => Phone.Output.Split("无法获取最新信息").Length > shown, "broken page list message");
            }
            finally
            {
                File.WriteAllText(Phone.DataFile, original);
            }
        }

    }
}
