using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using LanvaZo.BLL;
using LanvaZo.Model;
using Microsoft.Phone.Controls;

namespace LanvaZo
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Loaded is raised again on every return to the page, so this guards the one-time start.
        /// </summary>
        private bool _isStarted;

        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // This stays true only while this page is shown; OnNavigatedFrom clears it.
            App.IsNewsPage = true;
            // Headlines that arrived while another page was shown go into the tabs now.
            if (HeartBeat.UpdateNewsItems != null)
            {
                HeartBeat.UpdateNews(HeartBeat.UpdateNewsItems);
                // Cleared so that the same batch is not applied again on the next return.
                HeartBeat.UpdateNewsItems = null;
            }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            App.IsNewsPage = false;
            base.OnNavigatedFrom(e);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again each time the page is shown; register or log in only once.
            if (_isStarted) return;
            _isStarted = true;

            Login.StartRequest();
            Pictures.StartRequest();
        }

        private void NewsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            // Setting SelectedIndex to -1 below raises SelectionChanged again, and this check
            // ignores that nested call.
            if (listBox.SelectedIndex != -1)
            {
                var newsItem = listBox.SelectedItem as NewsItem;
                if (newsItem != null && newsItem.NavigateUri != null)
                {
                    newsItem.Top = 0;
                    newsItem.IsRead = true;
                    NavigationService.Navigate(newsItem.NavigateUri);
                }
                // Cleared so that the same item can be tapped again after coming back.
                listBox.SelectedIndex = -1;
            }
        }

        private void lstPictures_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstPictures.SelectedIndex != -1)
            {
                // The position in lstPictures is passed as index. It is then reset so the same
                // picture can be tapped again, and the nested -1 call is ignored.
                NavigationService.Navigate(new Uri("/Pages/PictureDetailPage.xaml?index=" + lstPictures.SelectedIndex, UriKind.Relative));
                lstPictures.SelectedIndex = -1;
            }
        }

        private void Weather_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/WeatherPage.xaml", UriKind.Relative));
        }

        private void MoreAttention_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/AttentionListPage.xaml", UriKind.Relative));
        }

        private void MoreHotNews_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/NewsListPage.xaml", UriKind.Relative));
        }
    }
}
