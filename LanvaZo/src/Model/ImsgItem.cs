/*
 * Plain data for a per-tab message, matched to a tab by Tid in DataService. Uri and ImgSource are
 * computed from Img on every read: new Uri(Img) needs an absolute address and throws on null, and
 * each read builds a fresh BitmapImage.
 */
using System;
using System.Windows.Media.Imaging;

namespace LanvaZo.Model
{
    public class ImsgItem
    {
        public int Tid { get; set; }

        private string _title;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Img { get; set; }

        public string Url { get; set; }

        public Uri Uri
        {
            get
            {
                return new Uri(Img);
            }
        }

        public BitmapImage ImgSource
        {
            get
            {
                return new BitmapImage(Uri);
            }
        }

        public int Type { get; set; }
    }
}
