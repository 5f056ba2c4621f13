/*
 * News entry whose display values are computed afresh on every read. IsRead turns text grey and
 * forces the plain icon. Otherwise a Top of 1 picks the hot icon and a star prefix. Url drives
 * both NavigateUri and MD5, the hash that also names the page PreGet caches.
 */
using System;
using LanvaZo.Framework.Helpers;
using System.IO.IsolatedStorage;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanvaZo.Model
{
    public class NewsItem
    {
        //新闻的TAB ID
        public int Tid { get; set; }

        //重点
        public int Top { get; set; }

        public Boolean IsRead { get; set; }

        public Brush Brush
        {
            get
            {
                if (IsRead)
                {
                    // Read titles are grey (150, 150, 150), unread ones white.
                    return new SolidColorBrush(Color.FromArgb(255, 150, 150, 150));
                }
                else
                {
                    return new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                }
            }
        }

        public Brush BrushDateAndFrom
        {
            get
            {
                if (IsRead)
                {
                    return new SolidColorBrush(Color.FromArgb(255, 150, 150, 150));
                }
                else
                {
                    // Unread date-and-source text is light blue; read text uses the same grey as
                    // Brush.
                    return new SolidColorBrush(Color.FromArgb(255, 96, 175, 255));
                }
            }
        }

        public BitmapImage IconSource
        {
            get
            {
                // Read state wins over Top, so a read hot item shows the plain icon.
                if (IsRead)
                {
                    return new BitmapImage(new Uri("../Images/News/news_icon.png", UriKind.Relative));
                }
                else
                {
                    if (this.Top == 1) //热门新闻
                    {
                        return new BitmapImage(new Uri("../Images/News/hot_news_icon.png", UriKind.Relative));
                    }
                    else
                    {
                        return new BitmapImage(new Uri("../Images/News/news_icon.png", UriKind.Relative));
                    }
                }
            }
        }

       
        //图标
        public string Img { get; set; }

        public Uri ImgUrl 
        { 
            get
            {
                if (!string.IsNullOrEmpty(this.Img))
                {
                    // The one-argument Uri constructor needs an absolute address, so a relative
                    // Img throws here; null or empty gives null.
                    return new Uri(Img);
                }
                else
                {
                    return null;
                }
            }
        }
        //下载到本地的图片地址
        public Uri LocalImgUrl
        {
            get;
            set;
        }

        //新闻Url
        public string Url { get; set; }
        public Uri NavigateUri
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Url))
                {
                    // Example: Url "p?a=1&b=2" gives "/Pages/NewsBrowserPage.xaml?url=p?a=1^b=2",
                    // which keeps the whole address in one query value instead of splitting it at
                    // &.
                    return new Uri("/Pages/NewsBrowserPage.xaml?url=" + this.Url.Replace("&", "^"), UriKind.Relative);
                }
                else
                {
                    return null;
                }
            }
            
        }

        public Uri IsoUri
        {
            get
            {
                // A bare relative name with no folder, while PreGet stores the same hash under its
                // PreGet directory.
                return new Uri(MD5 + ".html", UriKind.Relative);
            }
        }

        //新闻的标题
        public string Title { get; set; }
        public string Title2 
        { 
            get
            {
                if (Top == 1)//如果是重点
                {
                    // Example: Title "X" gives "★X" with Top 1, otherwise ">X".
                    return "★" + Title;
                }
                else
                {
                    return ">" + Title;
                }
            }
        }

        //Tc
        public string Tc { get; set; }

        //新闻的发布时间
        public long Date { get; set; }

        //新闻的简介
        public string Brief { get; set; }
        public string Brief2 { get; set; }

        //发布者
        public string From { get; set; }

        //发布日期
        public string Idate { get; set; }


        public string DateAndFrom
        {
            get
            {
     
                // Four spaces separate the two; a null part concatenates as empty.
                return Idate + "    " + From;
            }
            
        }
        public string Content
        {
            get;
            set;
        }

        public string MD5
        {
            get
            {
                // Recomputed from Url on every read.
                return MD5Helper.GetMd5String(Url);
            }
        }
    }
}
