/*
 * Holds the app's shared data in one RootModel, reached through a lazily created DataService, and
 * reshapes that data for the pages. The constructor gives RootModel empty collections, so callers
 * can fill them before any parse runs. ParseToPanoramaItems walks TabItems and builds
 * PanoramaItems: one news list per Type 0 tab, then a final tab of link items built from Type 1
 * and Type 2 tabs plus one fixed entry. ParseToPictureView trims PictureItems to the newest
 * twenty, deletes the stored files of the rest, and copies the kept ones into Pictures.Pictures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using LanvaZo.Framework;
using System.Windows.Controls;
using LanvaZo.Model;
using LanvaZo.ViewModel;
using System.Collections;

namespace LanvaZo.BLL
{
    public class DataService
    {
        private static DataService _instance;

        private static RootModel _rootModel;

        private DataService()
        {
            //加载数据

            RootModel = new RootModel();
            // Imsgs is not set here, so it stays null until assigned; ParseToPanoramaItems checks
            // for that.
            RootModel.TabItems = new ObservableCollection<TabItem>();
            RootModel.NewsItems = new ObservableCollection<NewsItem>();
            RootModel.PictureItems = new ObservableCollection<PictureItemViewModel>();
            RootModel.TabNewsItems = new ObservableCollection<TabNewsViewModel>();
            RootModel.Pictures = new PicturesViewModel { Pictures = new ObservableCollection<PictureItemViewModel>() };
            RootModel.WeatherItems = new WeatherViewModel();
            RootModel.PanoramaItems = new ObservableCollection<TabNewsViewModel>();
            RootModel.OpenedNews = new List<Opened>();
        }

        /// <summary>
        /// 获得单件实例
        /// </summary>
        /// <returns></returns>
        public static DataService GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DataService();
            }
            return _instance;
        }

        public RootModel RootModel
        {
            get { return _rootModel; }
            set { _rootModel = value; }
        }

		/// <summary>
		/// 由服务器得到的数据转化为Panorama新闻列表
		/// </summary>
		public void ParseToPanoramaItems()
		{
			ObservableCollection<NewsItem> moreNewsItems = new ObservableCollection<NewsItem>();
			// With no tabs loaded, two Type 0 tabs with fixed ids are added, so the panorama still
			// gets news sections.
			if (RootModel.TabItems.Count == 0)
			{
				TabItem tab1 = new TabItem { Id = 130, Type = 0 };

				TabItem tab2 = new TabItem { Id = 120, Type = 0 };

				RootModel.TabItems.Add(tab1);
				RootModel.TabItems.Add(tab2);
			}
			// There are thirteen image numbers, 0 to 12. convertedNums records those already
			// handed out, so each Type 1 tab gets a different image within one call.
			List<int> imgNumList = new List<int>() { 0,1,2,3,4,5,6,7,8,9,10,11,12};
			List<int> convertedNums=new List<int>();
			foreach (var tabItem in RootModel.TabItems)
			{
                if (tabItem.Type == 0)
                {
                    // A new TabNewsViewModel is appended to PanoramaItems for every Type 0 tab on
                    // each call.
                    TabNewsViewModel tabNews = new TabNewsViewModel { Tab = tabItem };
                    RootModel.PanoramaItems.Add(tabNews);
                    // Imsgs may be null. When several messages share this tab's id, the last one
                    // in the list wins.
                    if (RootModel.Imsgs != null)
                    {
                        foreach (var imsg in RootModel.Imsgs)
                        {
                            if (imsg.Tid == tabItem.Id)
                            {
                                tabNews.ImsgItem = imsg;
                            }
                        }
                    }

                    //置顶新闻优先
                    var topNews = (from n in RootModel.NewsItems
                                   where n.Tid == tabItem.Id && n.Top == 1
                                   orderby n.Date descending
                                   select n).Take(3);

                    //再取得其他的
                    IEnumerable<NewsItem> otherNews = (from n in RootModel.NewsItems
                                     where n.Tid == tabItem.Id && !topNews.Contains(n)
                                     orderby n.Date descending
                                     select n).Take(60 - topNews.Count());
                    // Each tab keeps up to 3 top-flagged items plus up to 60 minus that count of
                    // others, so at most 60; with 3 top items, 57 others are taken. A top-flagged
                    // item beyond the first three falls into otherNews and is reset to Top 0 here.
                    foreach (var item in otherNews)
                    {
                        item.Top = 0;
                    }
                    //取并集
                    var res = topNews.Union(otherNews);

                    //删除多余新闻
                    var delNews = from n in RootModel.NewsItems where n.Tid == tabItem.Id select n;
                    // Items of this tab outside the kept set have their preloaded html file, named
                    // by MD5, deleted from isolated storage and are then removed from NewsItems.
                    // ToList takes a snapshot, so the collection can change inside the loop.
                    var delNewsItems = delNews.Except(res).ToList();
                    foreach (NewsItem item in delNewsItems)
                    {
                        IsolatedStorageHelper oIsolatedStorage = new IsolatedStorageHelper();
                        //删除预加载文件
                        oIsolatedStorage.DeleteFile("PreGet\\" + item.MD5 + ".html");
                        RootModel.NewsItems.Remove(item);
                    }
                    tabNews.NewsItems = new ObservableCollection<NewsItem>();
                    res.ToList().ForEach(newsItem => tabNews.NewsItems.Add(newsItem));
                }
                else if (tabItem.Type == 1)     //更多新闻栏目
                {
                    // Every Type 1 tab except the one whose Txt equals the fixed title gets a
                    // random unused image; the fixed-title tab always gets its own image.
                    if (tabItem.Txt != "资讯中心")
                    {
						try
						{

							NewsItem newsItem = new NewsItem();
							newsItem.Title = tabItem.Txt;
							newsItem.Url = tabItem.Url;

							//随机选取未用过的图片编号
							var rnd = new Random();
							var imgNums = imgNumList.Except(convertedNums).ToList();
							// Once all thirteen numbers are used, the list is empty and
							// rnd.Next(0, 0) returns 0. The index then throws, and the catch drops
							// that tab from the link list.
							int imgNum = imgNums[rnd.Next(0, imgNums.Count)];
							convertedNums.Add(imgNum);
							newsItem.LocalImgUrl = new Uri("../Images/More/" + imgNum + ".jpg", UriKind.Relative);
							moreNewsItems.Add(newsItem);
						}
						catch (Exception)
						{
							//ignore
						}
                    }
                    else
                    {
                        moreNewsItems.Add(new NewsItem { Title = "资讯中心", Url = tabItem.Url, LocalImgUrl = new Uri("../Images/More/Information.jpg", UriKind.Relative) });
                    }
                }
                else if (tabItem.Type == 2)
                {
                    // Type 2 tabs get the configured Cellid appended to their Url as a cellid
                    // query parameter.
                    moreNewsItems.Add(new NewsItem { Title = tabItem.Txt, Url = tabItem.Url + "?cellid=" + ConfigService.GetInstance().Config.Cellid, LocalImgUrl = new Uri("../Images/More/City.jpg", UriKind.Relative) });
                }
			}
			//更多图片
			moreNewsItems.Add(new NewsItem { Title = "关注设置", Url = "http://m.newsportal.example/gzh.aspx", LocalImgUrl = new Uri("../Images/More/Attention.jpg", UriKind.Relative) });
			// The link tab is always added last, after all news sections, holding the collected
			// items. Tabs of any other Type add nothing.
			TabNewsViewModel moreTabNews = new TabNewsViewModel { Tab = new TabItem { Txt = "更多" } };
			RootModel.PanoramaItems.Add(moreTabNews);
			moreTabNews.NewsItems = moreNewsItems;
        }

        /// <summary>
        /// 由原始数据得到的图片数组放到ViewModel层返回给页面
        /// </summary>
        public void ParseToPictureView()
        {
            //读取前20张
            var resPictures = DataService.GetInstance().RootModel.PictureItems.OrderByDescending(p => p.Date).Take(20);
            //相减剩下的需要删除的图片
            var delPictures = DataService.GetInstance().RootModel.PictureItems.Except(resPictures).ToList();
            // Keeps the 20 pictures with the latest Date. With 25 items, the 5 oldest have their
            // files under Pictures\Pimg and Pictures\Img deleted and are removed from
            // PictureItems.
            foreach (var delPicture in delPictures)
            {
                IsolatedStorageHelper oIsolatedStorage = new IsolatedStorageHelper();
                oIsolatedStorage.DeleteFile("Pictures\\Pimg\\" + delPicture.IsoPimg);
                oIsolatedStorage.DeleteFile("Pictures\\Img\\" + delPicture.IsoImg);
                DataService.GetInstance().RootModel.PictureItems.Remove(delPicture);
            }

            // A kept picture is added to Pictures.Pictures only when no entry with the same Title
            // is already there, so repeat calls don't duplicate it. Entries already present are
            // never removed here.
            resPictures.ToList().ForEach(p =>
                {
                    bool isAdded = false;
                    //图片是否已经加入
                    foreach (var picture in RootModel.Pictures.Pictures)
                    {
                        if (picture.Title == p.Title)
                        {
                            isAdded = true;
                            break;
                        }
                    }
                    //没有则添加
                    if (!isAdded)
                    {
                        RootModel.Pictures.Pictures.Add(p);
                    }
                });
        }

    }
}
