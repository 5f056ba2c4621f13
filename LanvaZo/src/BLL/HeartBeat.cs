/*
 * Keeps the app in step with the server through a repeated heartbeat exchange. StartRequest builds
 * a POST body from stored config plus the opened-news list, sends it with a 15-second timeout and
 * records RequestTime. A good reply is saved under a settings key and then parsed for IMSG items,
 * incremental news and weather. Its nextspan, tabid and msgstamp attributes feed the next request.
 * Opened entries already reported are then dropped, PreGet may run, and the primary tile shows the
 * last IMSG. StartService, reached only on this success path, schedules the next StartRequest
 * after NextSpan minutes.
 */
using LanvaZo.Framework;
using LanvaZo.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using LanvaZo.ViewModel;

namespace LanvaZo.BLL
{
    public class HeartBeat
    {
        public static IWebClientMaker WebClientMaker;
        public static IDialogService DialogService;
        /// <summary>
        /// Reassigned with a fresh helper on every get or set of LastWebRequestResult.
        /// </summary>
        public static IIsolatedStorageHelper IsolatedStorageHelper;

        public static ShellTile TileToFind = ShellTile.ActiveTiles.First();
        public static String PostStr;
       
        /// <summary>
        /// Holds news that arrives while the news page is not showing. It is null until the first
        /// such batch, grows with later heartbeats, and is set back to null whenever a batch is
        /// applied directly.
        /// </summary>
        public static ObservableCollection<NewsItem> UpdateNewsItems;

        //发起HeartBeat请求的时间
        public static DateTime RequestTime;

        /// <summary>
        /// Checks the same key that LastWebRequestResult reads and writes, but straight through
        /// IsolatedStorageSettings, so renaming the key means changing both places.
        /// </summary>
        public static Boolean HasCachedWebRequestResult
        {
            get
            {
                return IsolatedStorageSettings.ApplicationSettings.Contains("HeartBeatLastWebRequestResult");
            }
        }
        
        public static String LastWebRequestResult
        {
            get
            {
                IsolatedStorageHelper = new IsolatedStorageHelper();
                return (String)IsolatedStorageHelper.GetSetting("HeartBeatLastWebRequestResult");
            }
            set
            {
                IsolatedStorageHelper = new IsolatedStorageHelper();
                IsolatedStorageHelper.SetSetting("HeartBeatLastWebRequestResult", value);
            }
        }

        public static void StartRequest()
        {
            ConfigService config = ConfigService.GetInstance();          
            // refreshtab is sent empty and fake as "1"; BuildHeartBeatStr also reads
            // RootModel.OpenedNews, so every entry opened so far goes into this body.
            PostStr = PostStringBuilder.BuildHeartBeatStr(config.Config.SessionId, config.Config.Pid, config.Config.Cellid, config.Config.MsgsTamp, config.Config.TabId, "", "1");
            
            WebClientMaker = new WebClientMaker();
            WebClientMaker.StartWithPostAndTimeout(config.Config.RequestUrl, TimeSpan.FromSeconds(15), OnSuccessfulWebRequest, () =>
            {
                Framework.Helpers.DispatcherHelper.BeginInvokeOnUIThreadAtEndOfQueue(OnFailedWebRequest);
            }, PostStr);
            
            RequestTime = DateTime.Now;
        }

        public static void StartService()
        {
            // NextSpan is a whole number of minutes, so "5" gives a 300-second delay; a
            // non-numeric value makes int.Parse throw.
            DispatcherTimerHelper.On(TimeSpan.FromSeconds(int.Parse(ConfigService.GetInstance().Config.NextSpan) * 60), StartRequest);
        }

        private static void OnSuccessfulWebRequest(UploadStringCompletedEventArgs e)
        {
            // The reply is saved first, and every parser below reads it back through the getter,
            // so all of them see this same string.
            LastWebRequestResult = e.Result;
            
            //解析，把解析出来的放到model里面
            //IMSG
            XmlParser.ParseImsgs(LastWebRequestResult);

            //合并增量的msgs
            MergeMsgs(LastWebRequestResult);

            //天气信息
            XmlParser.ParseWeather(LastWebRequestResult);


            //把消息推送后打开的状态清除
            var opened = from m in DataService.GetInstance().RootModel.OpenedNews
                         where m.Time > RequestTime
                         select m;
            // Example: request sent at 10:00; an article opened at 09:58 was reported and is
            // dropped, one opened at 10:01 stays for the next heartbeat.
            DataService.GetInstance().RootModel.OpenedNews = opened.ToList();

            
            if (ConfigService.GetInstance().Config.PreGet)
            {
                PreGet.StartRequest();
            }

            // The tile back uses the last IMSG item, whose Img must be an absolute URI or the Uri
            // constructor throws; with no items the tile is left as it was.
            IList<ImsgItem> ImsgItems = DataService.GetInstance().RootModel.Imsgs;
            if (ImsgItems.Count > 0 && TileToFind != null)
            {

                StandardTileData NewTileData = new StandardTileData
                {
                    Title = "melnoren",
                    BackgroundImage = new Uri("Background.png", UriKind.Relative),
                    Count = 0,
                    BackTitle = "重点新闻",
                    BackBackgroundImage = new Uri(ImsgItems[ImsgItems.Count - 1].Img, UriKind.Absolute),
                    BackContent = ImsgItems[ImsgItems.Count - 1].Title   
                };

                TileToFind.Update(NewTileData);
            }
           

            // Uses the NextSpan that MergeMsgs has just written into config.
            StartService();
        }

        /// <summary>
        /// The root attributes nextspan, tabid and msgstamp must exist (a missing one throws at
        /// .Value) and go into config for the next request. The msgs element is optional. When
        /// present, its cacheid becomes MsgsCacheid for PreGet, and each child becomes a NewsItem:
        /// tid, title, url, img and tc are required, date, brief, from and idate are optional.
        /// Items are appended to RootModel.NewsItems and gathered into a batch for the tabs.
        /// </summary>
        private static void MergeMsgs(String strXml)
        {
            XElement resp = XElement.Parse(strXml);


            ConfigService.GetInstance().Config.NextSpan = resp.Attribute("nextspan").Value;
            ConfigService.GetInstance().Config.TabId = resp.Attribute("tabid").Value;
            ConfigService.GetInstance().Config.MsgsTamp = resp.Attribute("msgstamp").Value;
            XElement msgsElement = resp.Element("msgs");
            if (msgsElement!=null)
            {
                ObservableCollection<NewsItem> NewsItems = new ObservableCollection<NewsItem>();
                ConfigService.GetInstance().Config.MsgsCacheid = msgsElement.Attribute("cacheid").Value;
                foreach (XElement item_node in msgsElement.Elements())
                {
                    NewsItem item = new NewsItem()
                    {
                        Tid = int.Parse(item_node.Attribute("tid").Value),
                        Title = item_node.Attribute("title").Value,
                        Url = item_node.Attribute("url").Value,
                        Img = item_node.Attribute("img").Value,
                        Tc = item_node.Attribute("tc").Value
                    };
                    if (item_node.Attribute("date") != null)
                    {
                        item.Date = long.Parse(item_node.Attribute("date").Value);
                    }
                    if (item_node.Attribute("brief") != null)
                    {
                        item.Brief = item_node.Attribute("brief").Value;
                    }
                    if (item_node.Attribute("from") != null)
                    {
                        item.From = item_node.Attribute("from").Value;
                    }
                    if (item_node.Attribute("idate") != null)
                    {
                        item.Idate = item_node.Attribute("idate").Value;
                    }
                    DataService.GetInstance().RootModel.NewsItems.Add(item);
                    NewsItems.Add(item);
                }

                if (App.IsNewsPage)
                {
                    try
                    {
                        // Items still pending from earlier heartbeats are discarded here; only
                        // this batch is inserted.
                        UpdateNewsItems = null;
                        UpdateNews(NewsItems);
                        
                       
                    }
                    catch(Exception)
                    {

                    }
                   
                }
                else//如果不是在新闻页，只要收集数据到updateNewsItems，当页面加载的时候，再更新
                {
                    // Batches pile up across heartbeats until the news page takes them.
                    if (UpdateNewsItems == null)
                    {
                        UpdateNewsItems = new ObservableCollection<NewsItem>();
                    }
                    foreach (NewsItem item in NewsItems)
                    {
                        UpdateNewsItems.Add(item);
                    }
                }
                
            }

        }

       


        private static void OnFailedWebRequest()
        {
        }


        /// <summary>
        /// For each panorama tab and each new item whose Tid equals the tab id, the item is
        /// inserted just before the tab's first entry whose Top is not 1, which keeps top entries
        /// pinned. Items from MergeMsgs have Top 0. Example: tab [T, A] with batch X then Y becomes
        /// [T, X, A], then [T, Y, X, A]. A tab that is empty or holds only top entries gets
        /// nothing.
        /// </summary>
        public static void UpdateNews(ObservableCollection<NewsItem> NewsItems)
        {
            foreach (TabNewsViewModel pItem in DataService.GetInstance().RootModel.PanoramaItems)
            {
                foreach (NewsItem nItem in NewsItems)
                {
                    if (nItem.Tid == pItem.Tab.Id)
                    {
                        for (int i = 0; i < pItem.NewsItems.Count; i++)
                        {
                            if (pItem.NewsItems[i].Top != 1)
                            {
                                pItem.NewsItems.Insert(i, nItem);

                                // Without the break, the item just inserted would be found again
                                // at the next index and insertion would never stop.
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
