/*
 * Checks the app's data rules without any page. Each test resets the app's statics through
 * Phone.NewRun, or also empties the isolated store through Phone.Install, then fills the shared
 * RootModel, calls one DataService, HeartBeat or XmlParser step and asserts the lists, files or
 * strings it leaves. The tests share one DataService singleton, so they rely on the assembly-wide
 * CollectionBehavior in Phone.cs that turns off parallel runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using LanvaZo.BLL;
using LanvaZo.Framework;
using LanvaZo.Model;
using LanvaZo.ViewModel;
using Xunit;

namespace LanvaZo.Tests
{
    /// <summary>The rules the jobs rest on: building the tabs, placing merged headlines, the gallery's cut and the
    /// weather strings.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Read anew on every use, so after NewRun replaces the DataService instance this returns
        /// the fresh model, not one a test captured earlier.
        /// </summary>
        private static RootModel Root
        {
            get { return DataService.GetInstance().RootModel; }
        }

        [Fact]
        public void RegisterReply_BecomesNewsTabsWithTheMoreTabLast()
        {
            Phone.NewRun();
            var config = ConfigService.GetInstance().Config;
            config.Cellid = ",,,";
            var request = PostStringBuilder.BuildRegString(config.Pid, config.Vid, config.DeviceUniqueId, config.Cellid, config.Pkgid, config.DeviceName, "1");
            // The server is only built, never started; Answer turns the request into a reply in
            // memory, read from the same data file whose heartbeatspan Phone rewrote to 5,5, which
            // agrees with the NextSpan of 5 checked below.
            string reply = new NewsServer.Server(Phone.DataFile, 0).Answer(XElement.Parse(request)).ToString();

            // Parsing must come first: ParseToPanoramaItems builds the tabs from what ParseXml
            // stored.
            XmlParser.ParseXml(reply);
            DataService.GetInstance().ParseToPanoramaItems();

            Assert.Equal("5", config.NextSpan);
            Assert.Equal(new[] { 130, 120 }, Root.PanoramaItems.Take(2).Select(p => p.Tab.Id));
            Assert.Equal("年末购物季 全场优惠", Root.PanoramaItems[1].ImsgItem.Title);
            Assert.Equal(new[] { "全市地铁新线今日开通运营", "冬季供暖全面启动 室温达标率提升" }, Root.PanoramaItems[0].NewsItems.Take(2).Select(n => n.Title));
            var more = Root.PanoramaItems.Last();
            Assert.Equal("更多", more.Tab.Txt);
            Assert.Equal(new[] { "资讯中心", "本地", "关注设置" }, more.NewsItems.Select(n => n.Title));
            Assert.Equal("../Images/More/Information.jpg", more.NewsItems[0].LocalImgUrl.OriginalString);
            Assert.Equal("http://m.newsportal.example/city.aspx?cellid=,,,", more.NewsItems[1].Url);
        }

        [Fact]
        public void PanoramaItems_KeepThreeTopStoriesFirstAndSixtyInAllAndDropTheRestWithTheirPages()
        {
            Phone.Install();
            // Dates 1000 to 1069 with every tenth item top gives seven top stories, n0 through
            // n60. The test expects only the newest three (n60, n50, n40) to lead, n30 to lose its
            // Top flag, and the ten oldest, n0 to n9 among them, to be cut so 60 remain.
            for (int i = 0; i < 70; i++)
                Root.NewsItems.Add(new NewsItem { Tid = 130, Title = "n" + i, Url = "http://m.newsportal.example/n/" + i, Date = 1000 + i, Top = i % 10 == 0 ? 1 : 0 });
            var dropped = Root.NewsItems.First(n => n.Title == "n1");
            var helper = new IsolatedStorageHelper();
            helper.CreateDirectory("PreGet");
            // A cached page for a dropped item, so the test can see it removed with its headline.
            helper.CreateFileWithContent("PreGet\\" + dropped.MD5 + ".html", "<p/>", true);

            DataService.GetInstance().ParseToPanoramaItems();

            Assert.Equal(new[] { 130, 120 }, Root.TabItems.Select(t => t.Id));
            var kept = Root.PanoramaItems[0].NewsItems;
            Assert.Equal(60, kept.Count);
            Assert.Equal(new[] { "n60", "n50", "n40" }, kept.Take(3).Select(n => n.Title));
            Assert.Equal(0, Root.NewsItems.Single(n => n.Title == "n30").Top);
            Assert.Equal(60, Root.NewsItems.Count);
            Assert.DoesNotContain(dropped, Root.NewsItems);
            Assert.False(helper.FileExists("PreGet\\" + dropped.MD5 + ".html"));
            Assert.Empty(Root.PanoramaItems[1].NewsItems);
        }

        [Fact]
        public void UpdateNews_PutsNewHeadlinesUnderTheTopStoriesOfTheirTab()
        {
            Phone.NewRun();
            Func<string, int, NewsItem> news = (title, top) => new NewsItem { Tid = 130, Title = title, Top = top };
            var tab = new TabNewsViewModel { Tab = new TabItem { Id = 130 }, NewsItems = new ObservableCollection<NewsItem> { news("t1", 1), news("t2", 1), news("old", 0) } };
            var onlyTop = new TabNewsViewModel { Tab = new TabItem { Id = 120 }, NewsItems = new ObservableCollection<NewsItem> { new NewsItem { Tid = 120, Title = "t", Top = 1 } } };
            Root.PanoramaItems.Add(tab);
            Root.PanoramaItems.Add(onlyTop);

            // Each new headline for tab 130 is expected right after the top stories, so b, added
            // later, lands above a; c for tab 120 is expected not to appear, where the tab holds
            // only a top story.
            HeartBeat.UpdateNews(new ObservableCollection<NewsItem> { news("a", 0), news("b", 0), new NewsItem { Tid = 120, Title = "c" } });

            Assert.Equal(new[] { "t1", "t2", "b", "a", "old" }, tab.NewsItems.Select(n => n.Title));
            Assert.Equal(new[] { "t" }, onlyTop.NewsItems.Select(n => n.Title));
        }

        [Fact]
        public void PictureView_KeepsTheTwentyNewestOnceEachAndDeletesTheOthersFiles()
        {
            Phone.Install();
            // Dates run 2015120100 to 2015120121, so p21 is newest and p0 and p1 are the two cut
            // by the limit of twenty.
            for (int i = 0; i < 22; i++)
                Root.PictureItems.Add(new PictureItemViewModel { Title = "p" + i, Date = "2015120" + (100 + i), Img = "http://img.newsportal.example/" + i, Pimg = "http://img.newsportal.example/p" + i });
            var oldest = Root.PictureItems[0];
            var helper = new IsolatedStorageHelper();
            helper.CreateFileWithContent("Pictures\\Pimg\\" + oldest.IsoPimg, "x", true);

            DataService.GetInstance().ParseToPictureView();
            // A second pass checks that pictures already shown are not added again.
            DataService.GetInstance().ParseToPictureView();

            Assert.Equal(20, Root.Pictures.Pictures.Count);
            Assert.Equal("p21", Root.Pictures.Pictures[0].Title);
            Assert.DoesNotContain(Root.Pictures.Pictures, p => p.Title == "p0" || p.Title == "p1");
            Assert.Equal(20, Root.PictureItems.Count);
            Assert.False(helper.FileExists("Pictures\\Pimg\\" + oldest.IsoPimg));
        }

        [Fact]
        public void Weather_StringsAreCutAtTheirMarks()
        {
            Phone.NewRun();
            // Radiation and cleancard keep the text before # behind a label; degree 12/20度 splits
            // into high 12 and low 20; time keeps the part after the dash.
            XmlParser.ParseWeather("<resp><weather>" +
                "<item day=\"0\" time=\"6:00-21:00\" date=\"2015-10-27 星期二\" city=\"北京\" icon=\"3\" desc=\"小雪\" degree=\"12/20度\" wind=\"北风\" radiation=\"强#注意防晒\" cleancard=\"不宜#有雨\" clothe=\"\" gm=\"\" citycode=\"101010100\" />" +
                "<item day=\"3\" time=\"2015-10-30\" icon=\"9\" desc=\"晴\" degree=\"1/8度\" wind=\"微风\" /></weather></resp>");

            var today = Root.WeatherItems.TodayWeather;
            Assert.Equal("紫外线  强", today.Radiation);
            Assert.Equal("洗车  不宜", today.Cleancar);
            Assert.Equal("12", today.HighDegree);
            Assert.Equal("20", today.LowDegree);
            Assert.Equal("21:00", today.Time2);
            Assert.Equal("2015-10-27", today.Date2);
            // The item with day 3 is expected as the only week entry, with Day 1.
            var day = Assert.Single(Root.WeatherItems.WeekWeather);
            Assert.Equal(1, day.Day);
            Assert.Equal("8", day.LowDegree);
        }
    }
}
