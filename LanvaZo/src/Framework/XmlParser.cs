/*
 * Turns server XML strings into app state. ParseXml passes one response through the config, tab,
 * message, weather and image-message parsers in that order, and each of them parses the whole
 * string again with XElement.Parse and reads its own child element. Results are written to shared
 * singletons: session and stamp fields go to ConfigService's Config, and collections go to
 * DataService's RootModel, so callers read them there rather than from return values. ParsePicture
 * and ParseOneMsg take separate documents, and ParseCity reads the packaged city.xml. Required
 * attributes are read through .Value directly, so a missing one throws and ends that parse, while
 * optional ones are null-checked first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using LanvaZo.Model;
using LanvaZo.BLL;
using LanvaZo.ViewModel;

namespace LanvaZo.Framework
{
    public class XmlParser
    {
        /// <summary>
        /// Captured once when the type initialises, so every parser below adds to the same
        /// RootModel instance; ParseImsgs reaches it through DataService.GetInstance() instead.
        /// </summary>
        static DataService ds = DataService.GetInstance();
        public static void ParseXml(string strXml)
        {
            // Null or empty input is ignored. Otherwise all five parsers run, even when
            // ParseConfig bails out early on ret="-1".
            if (!string.IsNullOrEmpty(strXml))
            {
                ParseConfig(strXml);
                ParseTab(strXml);
                ParseMsgs(strXml);
                ParseWeather(strXml);
                ParseImsgs(strXml);
            }

        }
        public static void ParseConfig(string strXml)
        {
            XElement root = XElement.Parse(strXml);

            // The root must carry a ret attribute; "-1" leaves every Config field as it was.
            if (root.Attribute("ret").Value=="-1")
            {
                return;
            }

            ConfigService.GetInstance().Config.SessionId = root.Attribute("sessionid").Value;
            ConfigService.GetInstance().Config.HeartbeatSpan = root.Attribute("heartbeatspan").Value;
            // NextSpan is the text before the first comma of heartbeatspan, e.g. "30,60" gives
            // "30", so heartbeatspan must contain a comma.
            ConfigService.GetInstance().Config.NextSpan = ConfigService.GetInstance().Config.HeartbeatSpan.Substring(0, 
                ConfigService.GetInstance().Config.HeartbeatSpan.IndexOf(","));

            ConfigService.GetInstance().Config.TabId = root.Attribute("tabid").Value;
            ConfigService.GetInstance().Config.MsgsTamp = root.Attribute("msgstamp").Value;
            ConfigService.GetInstance().Config.Hisstamp = root.Attribute("hisstamp").Value;
        }

        public static void ParseTab(string strXml)
        {
            XElement root = XElement.Parse(strXml);
            XElement element = root.Element("tab");
            if (element!=null)
            {
                //遍历tag数据       
                IEnumerable<XElement> it = element.Elements();
                // Each child of tab is appended to TabItems without clearing or de-duplicating, so
                // parsing the same response twice doubles the tabs. id, isshow, canorder and type
                // must parse as integers.
                foreach (XElement item in it)
                {
                    //实例化对象
                    var tabItem = new TabItem();

                    tabItem.Id = int.Parse(item.Attribute("id").Value);
                    tabItem.Txt = item.Attribute("txt").Value;
                    tabItem.Icon = item.Attribute("icon").Value;
                    
                    tabItem.IsShow = int.Parse(item.Attribute("isshow").Value);
                    tabItem.CanOrder = int.Parse(item.Attribute("canorder").Value);
                    tabItem.Type = int.Parse(item.Attribute("type").Value);
                    if (item.Attribute("url")!=null)
                    {
                        tabItem.Url = item.Attribute("url").Value;
                    }
                    if (item.Attribute("def")!=null)
                    {
                        tabItem.Def = item.Attribute("def").Value;
                    }
                   
                    ds.RootModel.TabItems.Add(tabItem);
                }   
            }
           
        }

        public static void ParseMsgs(string strXml)
        {
            XElement root = XElement.Parse(strXml);
            XElement element = root.Element("msgs");
            if (element!=null)
            {
                // The msgs element must carry cacheid even when it has no children.
                ConfigService.GetInstance().Config.MsgsCacheid = element.Attribute("cacheid").Value;
                //遍历tag数据       
                IEnumerable<XElement> it = element.Elements();
                // Each child needs tid, title, url, img and tc; date (a long), brief, from, idate
                // and top (an int) are optional and keep the NewsItem defaults when absent.
                foreach (XElement item in it)
                {
                    //实例化对象
                    var msgItem = new NewsItem();

                    msgItem.Tid=int.Parse(item.Attribute("tid").Value);
                    msgItem.Title=item.Attribute("title").Value;
                    msgItem.Url=item.Attribute("url").Value;
                    msgItem.Img=item.Attribute("img").Value;
                    msgItem.Tc=item.Attribute("tc").Value;
                    if (item.Attribute("date")!=null)
                    {
                        msgItem.Date = long.Parse(item.Attribute("date").Value);
                    }
                    if (item.Attribute("brief") != null)
                    {
                        msgItem.Brief = item.Attribute("brief").Value;
                    }
                    if (item.Attribute("from") != null)
                    {
                        msgItem.From = item.Attribute("from").Value;
                    }
                    if (item.Attribute("idate") != null)
                    {
                        msgItem.Idate =item.Attribute("idate").Value;
                    }
                    if (item.Attribute("top")!=null)
                    {
                        msgItem.Top = int.Parse(item.Attribute("top").Value);
                    }
                    
                    ds.RootModel.NewsItems.Add(msgItem);
                }
            }
        }

        /// <summary>
        /// Builds a single NewsItem. Every child of msgs overwrites the same object, so the last
        /// child's values win, but an optional attribute missing on the last child keeps the value
        /// an earlier child set. With no msgs element, a default NewsItem is returned.
        /// </summary>
        public static NewsItem ParseOneMsg(string strXml)
        {
            XElement root = XElement.Parse(strXml);
            XElement element = root.Element("msgs");

            var msgItem = new NewsItem();

            if (element!=null)
            {
                //遍历tag数据       
                IEnumerable<XElement> it = element.Elements();
                foreach (XElement item in it)
                {
                    //实例化对象
                    msgItem.Tid = int.Parse(item.Attribute("tid").Value);
                    msgItem.Title = item.Attribute("title").Value;
                    msgItem.Url = item.Attribute("url").Value;
                    msgItem.Img = item.Attribute("img").Value;
                    msgItem.Tc = item.Attribute("tc").Value;
                    if (item.Attribute("date") != null)
                    {
                        msgItem.Date =long.Parse(item.Attribute("date").Value);
                    }
                    if (item.Attribute("brief") != null)
                    {
                        msgItem.Brief = item.Attribute("brief").Value;
                    }
                    if (item.Attribute("from") != null)
                    {
                        msgItem.From = item.Attribute("from").Value;
                    }
                    if (item.Attribute("idate") != null)
                    {
                        msgItem.Idate = item.Attribute("idate").Value;
                    }
                    if (item.Attribute("top") != null)
                    {
                        msgItem.Top =int.Parse(item.Attribute("top").Value);
                    }
                }
            }
            return msgItem;
        }

        /// <summary>
        /// 解析天气
        /// </summary>
        /// <param name="strXml"></param>
        public static void ParseWeather(string strXml)
        {
            XElement root = XElement.Parse(strXml);
            XElement element = root.Element("weather");
            
                //遍历tag数据       
                if (element!=null)
                {
                    // WeekWeather is replaced only when a weather element exists, so old forecasts
                    // stay if the response has none. TodayWeather is only set by a day="0" child.
                    ds.RootModel.WeatherItems.WeekWeather = new ObservableCollection<WeatherItem>();
                    IEnumerable<XElement> it = element.Elements();
                    foreach (XElement item in it)
                    {
                        // The day attribute is compared as text: exactly "0" is today, and any
                        // other value is stored as a forecast entry with Day 1.
                        if (item.Attribute("day").Value=="0")
                        {
                            WeatherItem weatherItem = new WeatherItem();
                            weatherItem.Day = 0;
                            weatherItem.Time = item.Attribute("time").Value;
                            weatherItem.Date = item.Attribute("date").Value;
                            weatherItem.City = item.Attribute("city").Value;
                            weatherItem.Icon = int.Parse(item.Attribute("icon").Value);
                            weatherItem.Desc = item.Attribute("desc").Value;
                            weatherItem.Degree = item.Attribute("degree").Value;
                            weatherItem.Wind = item.Attribute("wind").Value;
                            weatherItem.Radiation = item.Attribute("radiation").Value;
                            // Keeps the text before the first '#' behind a label, e.g. "3#x"
                            // becomes "紫外线  3"; a value without '#' throws.
                            weatherItem.Radiation = "紫外线  " + weatherItem.Radiation.Substring(0, weatherItem.Radiation.IndexOf("#"));
                            // The source attribute is named cleancard; it is trimmed at '#' the
                            // same way.
                            weatherItem.Cleancar = item.Attribute("cleancard").Value;
                            weatherItem.Cleancar = "洗车  " + weatherItem.Cleancar.Substring(0, weatherItem.Cleancar.IndexOf("#"));
                            weatherItem.Clothe = item.Attribute("clothe").Value;
                            weatherItem.Gm = item.Attribute("gm").Value;
                            weatherItem.Citycode = item.Attribute("citycode").Value;

                            ds.RootModel.WeatherItems.TodayWeather = weatherItem;
                        }
                        else//未来7天
                        {
                            WeatherItem weatherItem = new WeatherItem();
                            weatherItem.Day = 1;
                            weatherItem.Time = item.Attribute("time").Value;
                            weatherItem.Icon = int.Parse(item.Attribute("icon").Value);
                            weatherItem.Desc = item.Attribute("desc").Value;
                            weatherItem.Degree = item.Attribute("degree").Value;
                            weatherItem.Wind = item.Attribute("wind").Value;

                            ds.RootModel.WeatherItems.WeekWeather.Add(weatherItem);
                        }

                    }   
                }
               

            
        }

        /// <summary>
        /// 壁纸
        /// </summary>
        /// <param name="strXml"></param>
        public static void ParsePicture(string strXml)
        {
            // Here the root element is the picture list itself; its ver attribute goes to
            // PictureVer and each child becomes a PictureItemViewModel.
            XElement root = XElement.Parse(strXml);
            ConfigService.GetInstance().Config.PictureVer = root.Attribute("ver").Value;
            //遍历tag数据       
            IEnumerable<XElement> it = root.Elements();
            foreach (XElement item in it)
            {
                //实例化对象
                var picItem = new PictureItemViewModel();

                picItem.Pimg = item.Attribute("pimg").Value;
                picItem.Img = item.Attribute("img").Value;
                picItem.Txt = item.Attribute("txt").Value;
                picItem.Title = item.Attribute("title").Value;
                picItem.From = item.Attribute("from").Value;
                picItem.Date = item.Attribute("date").Value;
                picItem.Idate = item.Attribute("idate").Value;
                
                bool exists = false;
                // A picture is skipped if any item already in PictureItems has the same Title,
                // including ones added earlier in this call, so the first one with a given title
                // wins.
                foreach (PictureItemViewModel item2 in ds.RootModel.PictureItems)
                {
                    if (item2.Title == picItem.Title)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    ds.RootModel.PictureItems.Add(picItem);
                }
               
                
            }   
        }

        public static void ParseImsgs(string strXml)
        {
            // The list is reset before parsing, so Imsgs ends up empty when the response has no
            // imsgs element.
            DataService.GetInstance().RootModel.Imsgs = new List<ImsgItem>();
            XElement root = XElement.Parse(strXml);
            XElement element = root.Element("imsgs");
            if (element != null)
            {
                //遍历tag数据       
                IEnumerable<XElement> it = element.Elements();
                // Two levels: tid comes from the outer element and the other fields from each
                // inner one. Only entries with type 1 are kept, though all of them must parse.
                foreach (XElement item in it)
                {
                    IEnumerable<XElement> it2 = item.Elements();
                    foreach (XElement item2 in it2)
                    {
                        var iMsgItem = new ImsgItem();
                        iMsgItem.Tid = int.Parse(item.Attribute("tid").Value);
                        iMsgItem.Title = item2.Attribute("title").Value;
                        iMsgItem.Img = item2.Attribute("img").Value;
                        iMsgItem.Url = item2.Attribute("url").Value;
                        iMsgItem.Type = int.Parse(item2.Attribute("type").Value);
                        if (iMsgItem.Type == 1)//如果是全屏图片，
                        {
                            DataService.GetInstance().RootModel.Imsgs.Add(iMsgItem);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list on each call. Each top-level element of city.xml is a province whose
        /// name is copied into every city under it, and each city supplies id, name and py.
        /// </summary>
        public static List<City> ParseCity()
        {
            var cities = new List<City>();
            ////全部列表文件
            XElement root = XElement.Load("city.xml");
            //遍历tag数据       
            IEnumerable<XElement> it = root.Elements();
            foreach (XElement item in it)
            {
                IEnumerable<XElement> it2 = item.Elements();
                foreach (XElement item2 in it2)
                {
                    var cityItem = new City();

                    cityItem.id = item2.Attribute("id").Value;
                    cityItem.Name = item2.Attribute("name").Value;
                    cityItem.Pinyin = item2.Attribute("py").Value;
                    cityItem.Province = item.Attribute("name").Value;
                    cities.Add(cityItem);
                }
            }
            return cities;
        }
    }
}
