/*
 * Exposes the main page's data as bindable properties; each setter stores the value and raises
 * PropertyChanged with the property's name. The constructor calls LoadData, which gets the shared
 * DataService (creating it on first use). LoadData points Pictures and TabItems at the same
 * objects RootModel holds, so items DataService later adds to those collections appear in bound
 * views without reassignment. WeatherVm, TabNewsItems, TabAttention, TabHotNews and TabOther are
 * not set by this class and stay null unless a caller assigns them.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using LanvaZo.BLL;
using System.Windows;
using System.Windows.Controls;
using LanvaZo.Model;

namespace LanvaZo.ViewModel
{
    public class MainViewModel:INotifyPropertyChanged
    {

        #region 属性

        private WeatherViewModel _weatherVm;
       /// <summary>
       /// 气象条件
       /// </summary>
        public WeatherViewModel WeatherVm
        {
            get
            {
                return _weatherVm;
            }

            // The setter raises the event even when the new value equals the old one; the other
            // setters work the same way.
            set
            {
                _weatherVm = value;
                NotifyPropertyChanged("WeatherVm");
            }
        }

        private ObservableCollection<TabItem> _tabItems;
        /// <summary>
        /// tab选项
        /// </summary>
        public ObservableCollection<TabItem> TabItems
        {
            get
            {
                return _tabItems;
            }

            set
            {
                _tabItems = value;
                NotifyPropertyChanged("TabItems");
            }
        }

        private ObservableCollection<TabNewsViewModel> _tabNewsItems;
        /// <summary>
        /// tab内容
        /// </summary>
        public ObservableCollection<TabNewsViewModel> TabNewsItems
        {
            get
            {
                return _tabNewsItems;
            }

            set
            {
                _tabNewsItems = value;
                NotifyPropertyChanged("TabNewsItems");
            }
        }

        private TabNewsViewModel _tabAttention;
        /// <summary>
        /// 关注
        /// </summary>
        public TabNewsViewModel TabAttention
        {
            get
            {
                return _tabAttention;
            }

            set
            {
                _tabAttention = value;
                NotifyPropertyChanged("TabAttention");
            }
        }

        private TabNewsViewModel _tabHotNews;
        /// <summary>
        /// 热点新闻
        /// </summary>
        public TabNewsViewModel TabHotNews
        {
            get
            {
                return _tabHotNews;
            }

            set
            {
                _tabHotNews = value;
                NotifyPropertyChanged("TabHotNews");
            }
        }

        private TabNewsViewModel _tabOther;
        /// <summary>
        /// 其他
        /// </summary>
        public TabNewsViewModel TabOther
        {
            get
            {
                return _tabOther;
            }

            set
            {
                _tabOther = value;
                NotifyPropertyChanged("TabOther");
            }
        }

        private PicturesViewModel _pictures;
        /// <summary>
        /// 图片列表
        /// </summary>
        public PicturesViewModel Pictures
        {
            get { return _pictures; }
            set
            {
                _pictures = value;
                NotifyPropertyChanged("Pictures");
            }
        }

        #endregion
        
        #region 逻辑
        public MainViewModel()
        {
            this.LoadData();
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public void LoadData()
        {
            var dataService = DataService.GetInstance();
            // Assigning these raises PropertyChanged, but during construction no handler can be
            // attached yet.
            Pictures = dataService.RootModel.Pictures;
            TabItems = dataService.RootModel.TabItems;
        }


        #endregion

        #region 属性修改事件
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性修改时
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers, PropertyChanged is null, so this check avoids a
            // NullReferenceException.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
