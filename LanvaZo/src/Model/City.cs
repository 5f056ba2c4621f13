/*
 * City record; FirstPy returns the first character of Pinyin and throws when Pinyin is null or
 * empty.
 */
using System;

namespace LanvaZo.Model
{
    public class City
    {
        public String id { get; set; }

        public String Name { get; set; }

        public String Province { get; set; }

        public String Pinyin {get; set;}

        
        public String FirstPy 
        {
            get{
                return Pinyin.Substring(0,1);
             }
        }
    }
}
