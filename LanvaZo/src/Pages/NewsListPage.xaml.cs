/*
 * Shows the hot news tab's items, bound once when the page is built. Tapping an item sets Top to
 * 0, marks it read and opens the browser page with the item's URL as a query parameter. Rows dim
 * while touched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LanvaZo.Framework;
using LanvaZo.Model;
using Microsoft.Phone.Controls;
using LanvaZo.Framework.Helpers;
using LanvaZo.ViewModel;

namespace LanvaZo.Pages
{
    public partial class NewsListPage : PhoneApplicationPage
    {
        public NewsListPage()
        {
            InitializeComponent();
            // If the hot news tab is still null when the page is built, the list stays unbound,
            // since nothing in this page binds it later.
            if (ViewModelLocator.MainStatic.TabHotNews != null)
            {
                HotNewsListBox.ItemsSource = ViewModelLocator.MainStatic.TabHotNews.NewsItems;
            }
                    }

        //列表点击
        private void HotNewsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        { 
            ListBox listbox = sender as ListBox;
            if (listbox.SelectedIndex != -1)
            {
                var newsItem = listbox.SelectedItem as NewsItem;
                if (newsItem != null)
                {
                    newsItem.Top = 0;
                    newsItem.IsRead = true;
                     // Replacing each ampersand keeps the news URL in one url parameter, for
                     // example a?x=1&y=2 is passed as a?x=1^y=2.
                     NavigationService.Navigate(new Uri("/Pages/NewsBrowserPage.xaml?url="+newsItem.Url.Replace("&","^"), UriKind.Relative));
                }
                // Cleared so that the same item can be tapped again after coming back.
                listbox.SelectedIndex = -1;
            }
        }

        private void NewsItem_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
             StackPanel sp = (StackPanel) sender;
             sp.Opacity = 0.5;
        }

        private void NewsItem_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
           StackPanel sp = (StackPanel)sender;
           sp.Opacity = 1;
        }
    }
}
