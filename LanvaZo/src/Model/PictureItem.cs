/*
 * Plain picture-news record; Img and Pimg hold the large and small image addresses as strings, and
 * both dates are strings.
 */
using Microsoft.Phone.Controls;

namespace LanvaZo.Model
{
    public class PictureItem
    {
        //图片新闻标题
        public string Title { get; set; }

        //图片新闻发布时间
        public string Date { get; set; }
        public string Idate { get; set; }

        //图片新闻发布来源
        public string From { get; set; }
        
        //图片新闻简介
        public string Txt { get; set; }

        //大图的url
        public string Img { get; set; }
        //小图的url
        public string Pimg { get; set; }
    }
}
