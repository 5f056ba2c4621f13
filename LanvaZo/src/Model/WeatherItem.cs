/*
 * Holds one day of weather as filled in by XmlParser.ParseWeather, with Day 0 for today and 1 for
 * forecast days. Its computed properties derive display values from the raw strings: the parts of
 * Time and Date, the high and low temperature from Degree, and the bundled image for Icon.
 */
using System;
using System.Windows.Media.Imaging;

namespace LanvaZo.Model
{
    public class WeatherItem
    {
        public int Day { get; set; }
        /// <summary>
        /// 6:00-21:00
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// The text after the first '-', e.g. "6:00-21:00" gives "21:00"; with no '-', IndexOf
        /// returns -1 and the whole string comes back. A null Time is caught and returns null.
        /// </summary>
        public string Time2
        {
            get
            {
                try
                {
                    return Time.Substring(Time.IndexOf("-") + 1, Time.Length - Time.IndexOf("-") - 1);
                }
                catch (Exception)
                {
                    return Time;
                }
            }
        }

        /// <summary>
        /// 2015-10-27 星期二
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// The text before the first space. With no space, Substring(0, -1) throws and the catch
        /// returns Date unchanged.
        /// </summary>
        public string Date2
        {
            get
            {
                try
                {
                    return Date.Substring(0, Date.IndexOf(" "));
                }
                catch (Exception)
                {
                    return Date;
                }
            }
        }

        public string City { get; set; }

       

        /// <summary>
        /// 天气类型
        /// </summary>
        public int Icon { get; set; }

        /// <summary>
        /// Icon values 0 to 4 pick a picture, and any other value falls back to the sun image. A
        /// new BitmapImage is built on every read.
        /// </summary>
        public BitmapImage IconSource
        {
            get
            {
                switch (Icon)
                {
                    case 0:
                        return new BitmapImage(new Uri("../Images/Weather/sun_m.png", UriKind.Relative));
                    case 1:
                        return new BitmapImage(new Uri("../Images/Weather/cloud_m.png", UriKind.Relative));
                    case 2:
                        return new BitmapImage(new Uri("../Images/Weather/rain_m.png", UriKind.Relative));
                    case 3:
                        return new BitmapImage(new Uri("../Images/Weather/snow_m.png", UriKind.Relative));
                    case 4:
                        return new BitmapImage(new Uri("../Images/Weather/other_m.png", UriKind.Relative));
                    default:
                        return new BitmapImage(new Uri("../Images/Weather/sun_m.png", UriKind.Relative));
                }

            }
        }

        /// <summary>
        /// Same Icon mapping as IconSource, using the small images.
        /// </summary>
        public BitmapImage SmallIconSource
        {
            get
            {
                switch (Icon)
                {
                    case 0:
                        return new BitmapImage(new Uri("../Images/Weather/Small/sun.png", UriKind.Relative));
                    case 1:
                        return new BitmapImage(new Uri("../Images/Weather/Small/cloud.png", UriKind.Relative));
                    case 2:
                        return new BitmapImage(new Uri("../Images/Weather/Small/rain.png", UriKind.Relative));
                    case 3:
                        return new BitmapImage(new Uri("../Images/Weather/Small/snow.png", UriKind.Relative));
                    case 4:
                        return new BitmapImage(new Uri("/Images/Weather/Small/"+
                            "other.png", UriKind.Relative));
                    default:
                        return new BitmapImage(new Uri("/Images/Weather/Small/" +
                        "sun.png", UriKind.Relative));
                }
            }
        }

        public string Desc { get; set; }

        /// <summary>
        /// 12/20度
        /// </summary>
        public string Degree { get; set; }

        public string HighDegree
        {
            get {
                // The text before '/', e.g. "12/20度" gives "12"; a Degree without '/' throws.
                return Degree.Substring(0, Degree.IndexOf("/"));
            }
        }

        public string LowDegree
        {
            get
            {
                // For "12/20度", IndexOf("/") is 2 and the length is 6, so Substring(3, 2) gives
                // "20". The count drops the last character, the unit sign.
                return Degree.Substring(Degree.IndexOf("/") + 1, Degree.Length - Degree.IndexOf("/")-2);
            }
        }

        public string Wind { get; set; }

        public string Radiation { get; set; }

        public string Cleancar { get; set; }

        public string Clothe { get; set; }

        public string Gm { get; set; }

        public string Citycode { get; set; }

        public string Lunar { get; set; }
    }
}
