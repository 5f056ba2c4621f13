/*
 * Binds one news tab to the UI: its TabItem, an image message, the full news collection and an
 * opaque View object. Each settable property raises PropertyChanged by name. NewsItems2 is
 * computed from NewsItems on every read and never raises a notification of its own.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using LanvaZo.Model;

namespace LanvaZo.ViewModel
{
    public class TabNewsViewModel:INotifyPropertyChanged
    {
        private TabItem _tab;

        public TabItem Tab
        {
            get
            {
                return _tab;
            }
            set
            {
                _tab = value;
                // Notifies on every assignment, even when the value does not change.
                NotifyPropertyChanged("Tab");
            }
        }

        private ImsgItem _imsgItem;

        public ImsgItem ImsgItem
        {
            get
            {
                return _imsgItem;
            }
            set
            {
                _imsgItem = value;
                NotifyPropertyChanged("ImsgItem");
            }
        }

        private ObservableCollection<NewsItem> _newsItems;

        public ObservableCollection<NewsItem>  NewsItems
        {
            get
            {
                return _newsItems;
            }
            set
            {
                _newsItems = value;
                NotifyPropertyChanged("NewsItems");
            }
        }

        public ObservableCollection<NewsItem> NewsItems2
        {
            get
            {
                // NewsItems must already be set, since Take on null throws. At most the first 8
                // items are used; a shorter list yields fewer.
                var list = NewsItems.Take(8);
                // A new collection is returned on each read, so bindings only pick up changes when
                // they read the property again.
                var newsitems = new ObservableCollection<NewsItem>();
                list.ToList().ForEach(newsItem =>
                {
                    // Brief2 is this list's brief, kept on the shared NewsItem objects: empty for
                    // every item whose Top is not 1. Img is left as it is, for NewsItems.
                    if (newsItem.Top!=1)
                    {
                       newsItem.Brief2 = "";
                    }
                    else
                    {
                        newsItem.Brief2 = newsItem.Brief;
                    }
                    
                    newsitems.Add(newsItem);
                });

                return newsitems;
            }

        }

        private object _view;

        public object View
        {
            get
            {
                return _view;
            }
            set
            {
                _view = value;
                NotifyPropertyChanged("View");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // Copied to a local so a subscriber removed between the null check and the call cannot
            // leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
