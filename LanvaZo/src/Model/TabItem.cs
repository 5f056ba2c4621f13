/*
 * Data holder for one tab: Id, Type, Url, Txt, Icon and Def, plus integer IsShow and CanOrder
 * flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace LanvaZo.Model
{
    public  class TabItem
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public string Url { get; set; }
        public string Txt { get; set; }
        public int IsShow { get; set; }
        public int CanOrder { get; set; }
        public string Icon { get; set; }
        public string Def { get; set; }
    }
}
