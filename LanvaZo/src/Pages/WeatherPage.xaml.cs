/*
 * Weather screen: the constructor points the main view model's WeatherVm at the shared
 * RootModel.WeatherItems, and tapping the city opens CityPage.
 */
using System;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using LanvaZo.BLL;
using LanvaZo.ViewModel;

namespace LanvaZo.Pages
{
    public partial class WeatherPage : PhoneApplicationPage
    {
        public WeatherPage()
        {
            InitializeComponent();
            
            ViewModelLocator.MainStatic.WeatherVm = DataService.GetInstance().RootModel.WeatherItems;
        }

        private void City_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/Pages/CityPage.Xaml", UriKind.Relative));
        }
    }
}
