/*
 * Shows the shared picture list in a pivot, one picture per item, opening at the index passed in
 * the navigation query. A selection change sets the item's ShowImg flag and passes the index to
 * Pictures.GetDetailPicture. A tap on the image, told from a swipe by how far it moves sideways,
 * toggles ShowTxt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using LanvaZo.ViewModel;

namespace LanvaZo.Pages
{
    /// <summary>
    /// 图片详情页
    /// </summary>
    public partial class PictureDetailPage : PhoneApplicationPage
    {
        private bool _isChanged;
        private double _manipulationOriginX;
        public PictureDetailPage()
        {
            InitializeComponent();
            // Selection is cleared before ItemsSource is set. If the shared list is still empty,
            // ParseToPictureView fills it first.
            this.PivotMain.SelectedIndex = -1;
            if (BLL.DataService.GetInstance().RootModel.Pictures.Pictures.Count == 0)
            {
                BLL.DataService.GetInstance().ParseToPictureView();
            }
            this.PivotMain.ItemsSource = BLL.DataService.GetInstance().RootModel.Pictures.Pictures;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.NavigationContext.QueryString.Count > 0)
            {
                // Whenever the query has any parameter, index must be present and numeric, or
                // int.Parse fails.
                this.PivotMain.SelectedIndex = int.Parse(this.NavigationContext.QueryString["index"]);
            }
        }

        private void PivotMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //显示大图
            PictureItemViewModel picItem = this.PivotMain.SelectedItem as PictureItemViewModel;

            if (NavigationContext.QueryString.Count > 0 && picItem != null)
            {
                // Here only the item at the requested index gets ShowImg 1; any other item gets 0.
                if (int.Parse(this.NavigationContext.QueryString["index"]) != this.PivotMain.SelectedIndex)
                {
                    picItem.ShowImg = 0;
                }
                else
                {
                    picItem.ShowImg = 1;
                }
            }

            //预加载其他的图片
            //切换有滑动和主动切换的两种情况
            if (this.PivotMain.SelectedIndex != -1)
            {
                BLL.Pictures.GetDetailPicture(this.PivotMain.SelectedIndex);
                // The first valid selection keeps that choice, and every later one forces ShowImg
                // to 1 for the new item. Index -1, as set in the constructor, is skipped.
                if (_isChanged)
                {
                    picItem.ShowImg = 1;
                }
                _isChanged = true;
            }

        }

        private void imgPicture_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            _manipulationOriginX = e.ManipulationOrigin.X;
        }

        private void imgPicture_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            //点击时切换文字显示
            if (Math.Abs(_manipulationOriginX - e.ManipulationOrigin.X) < 20)
            {
                PictureItemViewModel picItem = this.PivotMain.SelectedItem as PictureItemViewModel;
                if (picItem != null)
                {
                    if (picItem.ShowTxt == 1)
                    {
                        picItem.ShowTxt = 0;
                    }
                    else
                    {
                        picItem.ShowTxt = 1;
                    }
                }
            }
        }
    }
}
