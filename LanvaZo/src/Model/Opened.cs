/*
 * Pairs a URL with a DateTime.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace LanvaZo.Model
{
    public class Opened
    {
        public string Url { get; set; }
        public DateTime Time { get; set; }
    }
}
