/*
 * Shared data reached through DataService.GetInstance().RootModel. HeartBeat reads Imsgs, replaces
 * OpenedNews with a filtered list, appends to NewsItems and inserts new items into PanoramaItems
 * tabs. Imsgs and OpenedNews are plain fields, the rest are properties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LanvaZo.Model;
using LanvaZo.ViewModel;

namespace LanvaZo.Framework
{
    public class RootModel
    {
        //Tabs信息
        public ObservableCollection<TabItem> TabItems { get; set; }

        //News信息
        public ObservableCollection<NewsItem> NewsItems { get; set; }

        
        //MainPage的图片
        public ObservableCollection<PictureItemViewModel> PictureItems { get; set; }

        public ObservableCollection<TabNewsViewModel> TabNewsItems { get; set; }

        //图片新闻
        public PicturesViewModel Pictures { get; set; }

        //天气
        public WeatherViewModel WeatherItems { get; set; }

        //IMSG
        public IList<ImsgItem> Imsgs;
        
        public IList<Opened> OpenedNews;
       

        public ObservableCollection<TabNewsViewModel> PanoramaItems { get; set; }
    }
}
