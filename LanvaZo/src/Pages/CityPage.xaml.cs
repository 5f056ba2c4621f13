/*
 * Lists cities from XmlParser.ParseCity in groups keyed by FirstPy for a grouped list control.
 * Picking a city stores its id in the shared config, starts a weather request for it and returns
 * to the previous page without waiting for the reply. Each city row dims while touched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LanvaZo.BLL;
using LanvaZo.Framework;
using LanvaZo.Model;
using Microsoft.Phone.Controls;

namespace LanvaZo.Pages
{
    public partial class CityPage : PhoneApplicationPage
    {
        public class Group<T> : IEnumerable<T>
        {
            public string Title { get; set; } 
            public IList<T> Items { get; set; } 
            public Group(string name, IEnumerable<T> items)
            {
                Title = name;
                Items = new List<T>(items);
            }
            /// <summary>
            /// Two groups are equal when their Titles match, whatever items they hold.
            /// </summary>
            public override bool Equals(object obj)
            {
                Group<T> that = obj as Group<T>;

                return (that != null) && (this.Title.Equals(that.Title));
            }
            public IEnumerator<T> GetEnumerator()
            {
                return Items.GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator()
            {
                return Items.GetEnumerator();
            }
        }

        public CityPage()
        {
            InitializeComponent();
            var cities = XmlParser.ParseCity();

            // Sorting before grouping gives the groups in key order; for example, FirstPy values
            // B, A, B become group A with one city, then group B with two.
            var groups = from city in cities orderby city.FirstPy group city by city.FirstPy
                        into c select new Group<City>(c.Key, c);
            citiesListGroups.ItemsSource = groups;

        }

        private void citiesListGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (citiesListGroups.SelectedItem !=null)
            {
                // The id is written to the shared config before Weather.StartRequest reads it from
                // there.
                ConfigService.GetInstance().Config.CityId = (citiesListGroups.SelectedItem as City).id;
                Weather.StartRequest(ConfigService.GetInstance().Config.CityId);
                NavigationService.GoBack();
            }
        }

        private void CityItem_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            StackPanel sp = (StackPanel) sender;
            // Half opacity marks the touched row; ManipulationCompleted restores it to 1.
            sp.Opacity = 0.5;
        }

        private void CityItem_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            StackPanel sp = (StackPanel)sender;
            sp.Opacity = 1;
        }
    }
}
