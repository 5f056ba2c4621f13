/*
 * Builds the XML request bodies for the server commands reg, login, preget, picnews,
 * updateweather, heartbeat and kb by string concatenation. Each body is one root element, req for
 * reg and login and request for the rest, whose attributes carry the arguments exactly as passed,
 * without escaping. Only the heartbeat body has child content: an opened element listing
 * RootModel.OpenedNews, read at call time, with ampersands in their URLs escaped.
 */
using System;
using System.Text;
using LanvaZo.Model;
using LanvaZo.BLL;

namespace LanvaZo.Framework
{
    public class PostStringBuilder
    {
        public static String BuildRegString(String pid, String vid, String imei, String cellid, String pkgid, String model, String fake)
        {
            StringBuilder PostStr = new StringBuilder();
            // favid is always sent empty; the extra space after the element name does not matter
            // to an XML parser.
            PostStr.Append("<req  ")
                    .Append("cmd=\"reg\" ")
                    .Append("pid=\"" + pid + "\" ")
                    .Append("vid=\"" + vid + "\" ")
                    .Append("imei=\"" + imei + "\" ")
                    .Append("cellid=\"" + cellid + "\" ")
                    .Append("favid=\"\" ")
                    .Append("pkgid=\"" + pkgid + "\" ")
                    .Append("model=\"" + model + "\" ")
                    .Append("fake=\"" + fake + "\" ")
                    .Append("/>");

            return PostStr.ToString();
        }

        /// <summary>
        /// Carries the same identity attributes as reg, with tabid and msgstamp in place of favid,
        /// pkgid and model.
        /// </summary>
        public static String BuildLoginString(String pid, String vid, String imei, String cellid, String tabid, String msgstamp, String fake)
        {
            StringBuilder PostStr = new StringBuilder();
            PostStr.Append("<req  ")
                    .Append("cmd=\"login\" ")
                    .Append("pid=\"" + pid + "\" ")
                    .Append("vid=\"" + vid + "\" ")
                    .Append("imei=\"" + imei + "\" ")
                    .Append("cellid=\"" + cellid + "\" ")
                    .Append("tabid=\"" + tabid + "\" ")
                    .Append("msgstamp=\"" + msgstamp + "\" ")
                    .Append("fake=\"" + fake + "\" ")
                    .Append("/>");

            return PostStr.ToString();
        }

        /// <summary>
        /// PreGet calls this with mids and fake both "1"; cacheid comes from the msgs element of a
        /// heartbeat reply.
        /// </summary>
        public static String BuildPreGetStr(String sessionid, String pid, String cacheid, String mids, String fake)
        {
            StringBuilder PostStr = new StringBuilder();
            PostStr.Append("<request  ")
                    .Append("cmd=\"preget\" ")
                    .Append("sessionid=\"" + sessionid + "\" ")
                    .Append("pid=\"" + pid + "\" ")
                    .Append("cacheid=\"" + cacheid + "\" ")
                    .Append("mids=\"" + mids + "\" ")
                    .Append("fake=\"" + fake + "\" ")
                    .Append("/>");

            return PostStr.ToString();
        }

        /// <summary>
        /// Unlike preget, pid comes before sessionid here, and ver and channelid are added.
        /// </summary>
        public static String BuildPictureStr(String sessionid, String pid, String ver, String channelid, String fake)
        {
            StringBuilder PostStr = new StringBuilder();

            PostStr.Append("<request  ")
                   .Append("cmd=\"picnews\" ")
                   .Append("pid=\"" + pid + "\" ")
                   .Append("sessionid=\"" + sessionid + "\" ")
                   .Append("ver=\"" + ver + "\" ")
                   .Append("channelid=\"" + channelid + "\" ")
                   .Append("fake=\"" + fake + "\" ")
                   .Append("/>");

            return PostStr.ToString();
        }

        /// <summary>
        /// The cityid argument is sent in the city attribute.
        /// </summary>
        public static String BuildWeatherStr(String sessionid, String pid, String cityid, String fake)
        {
            StringBuilder PostStr = new StringBuilder();
            PostStr.Append("<request  ")
                   .Append("cmd=\"updateweather\" ")
                   .Append("city=\"" + cityid + "\" ")
                   .Append("sessionid=\"" + sessionid + "\" ")
                   .Append("pid=\"" + pid + "\" ")
                   .Append("fake=\"" + fake + "\" ")
                   .Append("/>");

            return PostStr.ToString();
        }

        /// <summary>
        /// Example: one opened entry with Url "p?a=1&amp;b=2" becomes &lt;item
        /// url="p?a=1&amp;amp;b=2" time="..." /&gt; inside &lt;opened&gt;; with no entries the body
        /// still carries an empty &lt;opened&gt;&lt;/opened&gt;.
        /// </summary>
        public static String BuildHeartBeatStr(String sessionid, String pid, String cellid, String msgstamp, String tabid, String refreshtab, String fake)
        {
            String openedString = "";

            foreach (var Opened in DataService.GetInstance().RootModel.OpenedNews)
            { 
                // Time is written to the minute in yyyy-MM-dd HH:mm form, so seconds are lost.
                openedString = openedString + "<item url=\"" + Opened.Url.Replace("&", "&amp;") + "\" time=\"" + Opened.Time.ToString("yyyy-MM-dd HH:mm") + "\" />";
            }
            StringBuilder PostStr = new StringBuilder();
            PostStr.Append("<request  ")
                   .Append("cmd=\"heartbeat\" ")
                   .Append("pid=\"" + pid + "\" ")
                   .Append("sessionid=\"" + sessionid + "\" ")
                   .Append("cellid=\"" + cellid + "\" ")
                   .Append("msgstamp=\"" + msgstamp + "\" ")
                   .Append("tabid=\"" + tabid + "\" ")
                   .Append("refreshtab=\"" + refreshtab + "\" ")
                   .Append("fake=\"" + fake + "\" ")
                   .Append(">")
                   .Append("<opened>" + openedString + "</opened>")
                   .Append("</request>");

            return PostStr.ToString();
        }

        /// <summary>
        /// The kb command carries only pid, session id and fake.
        /// </summary>
        public static string BuildWallBulletinStr(String sessionid, String pid, String fake)
        {
            StringBuilder PostStr = new StringBuilder();

            PostStr.Append("<request  ")
                   .Append("cmd=\"kb\" ")
                   .Append("pid=\"" + pid + "\" ")
                   .Append("sessionid=\"" + sessionid + "\" ")
                   .Append("fake=\"" + fake + "\" ")
                   .Append("/>");

            return PostStr.ToString();
        }
    }
}
