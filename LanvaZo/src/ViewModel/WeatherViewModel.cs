/*
 * Bindable weather data: TodayWeather holds one item and WeekWeather a collection. Each setter
 * raises PropertyChanged with its property name, so bound views refresh. Replacing WeekWeather
 * raises the event, while adding to or removing from the existing collection is reported by the
 * ObservableCollection itself, not by this class.
 */
using System;
using System.ComponentModel;
using LanvaZo.Model;
using System.Collections.ObjectModel;

namespace LanvaZo.ViewModel
{
    public class WeatherViewModel : INotifyPropertyChanged
    {
        private WeatherItem _todayWeather;
        /// <summary>
        /// 今日天气
        /// </summary>
        public WeatherItem TodayWeather
        {
            get
            {
                return _todayWeather;
            }

            set
            {
                _todayWeather = value;
                NotifyPropertyChanged("TodayWeather");
            }
        }

        private ObservableCollection<WeatherItem> _weekWeather;
        /// <summary>
        /// 一周天气
        /// </summary>
        public ObservableCollection<WeatherItem> WeekWeather
        {
            get
            {
                return _weekWeather;
            }

            set
            {
                _weekWeather = value;
                NotifyPropertyChanged("WeekWeather");
            }
        }

        #region 属性修改事件
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性修改时
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(String propertyName)
        {
            // The event is null while no handler is attached, so it is raised only when someone
            // listens.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
