/*
 * Holds one tab's settings as bindable properties that match the attributes XmlParser.ParseTab
 * reads from each tab element: id, type, url, txt, isshow, canorder, icon and def. Each setter
 * writes its field and then notifies, with no equality check, so assigning the value already held
 * still raises PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace LanvaZo.ViewModel
{
    /// <summary>
    /// Bindable tab settings; every setter raises PropertyChanged with the property's own name.
    /// </summary>
    public class TabViewModel : INotifyPropertyChanged
    {
        private int _id;

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                // Raised after the field is written, so a handler that reads Id back sees the new
                // value.
                NotifyPropertyChanged("Id");
            }
        }

        private int _type;

        public int Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                NotifyPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Url and Def stay null until assigned; ParseTab treats the url and def attributes as
        /// optional, unlike the others.
        /// </summary>
        private string _url;

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
                NotifyPropertyChanged("Url");
            }
        }

        private string _txt;

        public string Txt
        {
            get
            {
                return _txt;
            }
            set
            {
                _txt = value;
                NotifyPropertyChanged("Txt");
            }
        }

        private int _isShow;

        /// <summary>
        /// IsShow and CanOrder are kept as ints straight from the server's isshow and canorder
        /// attributes.
        /// </summary>
        public int IsShow
        {
            get
            {
                return _isShow;
            }
            set
            {
                _isShow = value;
                NotifyPropertyChanged("IsShow");
            }
        }

        private int _canOrder;

        public int CanOrder
        {
            get
            {
                return _canOrder;
            }
            set
            {
                _canOrder = value;
                NotifyPropertyChanged("CanOrder");
            }
        }

        private string _icon;

        public string Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
                NotifyPropertyChanged("Icon");
            }
        }

        private string _def;

        public string Def
        {
            get
            {
                return _def;
            }
            set
            {
                _def = value;
                NotifyPropertyChanged("Def");
            }
        }
        /// <summary>
        /// Null while nobody subscribes, and then NotifyPropertyChanged does nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler first so a subscriber leaving between the check and the call cannot
        /// cause a null call.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                // The name is a literal string in each setter, so renaming a property without
                // changing its string leaves bindings waiting for an event that never comes.
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
