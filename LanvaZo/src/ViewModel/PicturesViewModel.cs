using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace LanvaZo.ViewModel
{
    /// <summary>
    /// The gallery shown on the home screen and the picture detail page.
    /// </summary>
    public class PicturesViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Replacing the whole collection raises PropertyChanged. Adding or removing items notifies
        /// through ObservableCollection itself.
        /// </summary>
        private ObservableCollection<PictureItemViewModel> _pictures;
        /// <summary>
        /// 图片
        /// </summary>
        public ObservableCollection<PictureItemViewModel> Pictures
        {
            get
            {
                return _pictures;
            }

            set
            {
                // There is no equality check, so assigning the same instance raises
                // PropertyChanged again.
                _pictures = value;
                NotifyPropertyChanged("Pictures");
            }
        }

        #region 属性修改事件
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
