/*
 * Holds one picture item for data binding: text fields, two int flags that notify on change, and
 * two image addresses. Bitmap and Pbitmap build a BitmapImage from Img or Pimg on every read, and
 * IsoImg and IsoPimg pass those addresses through MD5Helper.GetMd5String. IsoBitmap and IsoPbitmap
 * simply store whatever image is assigned.
 */
namespace LanvaZo.ViewModel
{
    using System.ComponentModel;
    using System.Windows.Media.Imaging;
    using LanvaZo.Framework.Helpers;
    public class PictureItemViewModel : INotifyPropertyChanged
    {

        #region 属性
        /// <summary>
        /// These auto-properties raise no PropertyChanged, so bindings do not see later changes to
        /// them.
        /// </summary>
        public string Title { get; set; }
        public string Date { get; set; }
        public string Idate { get; set; }
        public string From { get; set; }
        public string Txt { get; set; }



        /// <summary>
        /// ShowTxt and ShowImg start at 1 and notify on every set, even when the value is
        /// unchanged.
        /// </summary>
        private int _showTxt = 1;

        public int ShowTxt
        {
            get
            {
                return _showTxt;
            }
            set
            {
                _showTxt = value;
                NotifyPropertyChanged("ShowTxt");
            }
        }

        private int _showImg = 1;

        public int ShowImg
        {
            get
            {
                return _showImg;
            }
            set
            {
                _showImg = value;
                NotifyPropertyChanged("ShowImg");
            }
        }      

        public string Img { get; set; }
        /// <summary>
        /// Computed on each read from Img, so it follows Img, but no notification is raised for it.
        /// </summary>
        public string IsoImg
        {
            get
            {
                return MD5Helper.GetMd5String(Img);
            }
        }

        public string Pimg { get; set; }
        public string IsoPimg
        {
            get
            {
                return MD5Helper.GetMd5String(Pimg);
            }
        }

        private BitmapImage _isoBitmap;
        private BitmapImage _isoPbitmap;
        public BitmapImage Bitmap
        {
            get
            {
                // A new image is created on each read, and Img must be an absolute URI, since the
                // Uri constructor throws for null or relative strings.
                return new BitmapImage(new System.Uri(Img, System.UriKind.Absolute));
            }
            set
            {
                // The getter builds the picture from Img, so a picture set here is kept as its address.
                Img = value.UriSource.OriginalString;
                // Only Bitmap is announced, not Img or IsoImg, though both follow the new address.
                NotifyPropertyChanged("Bitmap");
            }
        }

        public BitmapImage Pbitmap
        {
            get
            {
                return new BitmapImage(new System.Uri(Pimg, System.UriKind.Absolute));
            }
            set
            {
                Pimg = value.UriSource.OriginalString;
                NotifyPropertyChanged("Pbitmap");
            }
        }

        /// <summary>
        /// Unlike Bitmap, this keeps the assigned image itself rather than rebuilding it from an
        /// address.
        /// </summary>
        public BitmapImage IsoBitmap
        {
            get
            {
                return _isoBitmap;
            }
            set
            {
                _isoBitmap = value;
                NotifyPropertyChanged("IsoBitmap");
            }
        }

        public BitmapImage IsoPbitmap
        {
            get
            {
                return _isoPbitmap;
            }
            set
            {
                _isoPbitmap = value;
                NotifyPropertyChanged("IsoPbitmap");
            }

        }
        #endregion

        #region 事件
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
