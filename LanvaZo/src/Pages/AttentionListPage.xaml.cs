/*
 * Shows the NewsItems of ViewModelLocator.MainStatic.TabAttention in a list and opens a tapped
 * item in NewsBrowserPage. The item's Url goes in the url query value with each & replaced by ^.
 * NewsBrowserPage turns each ^ back into & before using it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LazyListBox;
using LanvaZo.BLL;
using LanvaZo.Model;
using LanvaZo.ViewModel;
using Microsoft.Phone.Controls;

namespace LanvaZo.Pages
{
    public partial class AttentionListPage : PhoneApplicationPage
    {
        public AttentionListPage()
        {
            InitializeComponent();
            // When TabAttention is null, no ItemsSource is set and the list stays empty.
            if (ViewModelLocator.MainStatic.TabAttention != null)
            {
                HotNewsListBox.ItemsSource = ViewModelLocator.MainStatic.TabAttention.NewsItems;
            }
        }

        private void HotNewsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox.SelectedIndex != -1)
            {
                var newsItem = listBox.SelectedItem as NewsItem;
                if (newsItem != null)
                {
                    // Top and IsRead are changed on the shared NewsItems object itself before
                    // navigating away.
                    newsItem.Top = 0;
                    newsItem.IsRead = true;
                    NavigationService.Navigate(new Uri("/Pages/NewsBrowserPage.xaml?url=" + newsItem.Url.Replace("&", "^"), UriKind.Relative));
                }
                // Cleared so that the same item can be tapped again after coming back.
                listBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Dims the touched row to half opacity until ManipulationCompleted restores it. The sender
        /// must be a StackPanel or the cast throws.
        /// </summary>
        private void NewsItem_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            var panel = (StackPanel)sender;
            panel.Opacity = .5;
        }

        private void NewsItem_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            var panel = (StackPanel)sender;
            panel.Opacity = 1;
        }
    }
}
