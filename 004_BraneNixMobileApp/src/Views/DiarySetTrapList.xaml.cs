/*
 * Ties a Google map to the page's DiarySetTrapListViewModel, which is read from BindingContext.
 * Two view model events drive the map: PinChanged rebuilds the map's pins from PinList, and
 * MoveToRegion moves the camera to Region. Tapping a pin looks up the gallery item with the same
 * label and coordinates, scrolls the list to it and hands it to the view model. The tapped pin is
 * also recorded, and a later tap on the map selects that recorded pin again.
 */
using BraneNix.MobileApp.ViewModels;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace BraneNix.MobileApp.Views
{
    /// <summary>
    /// 視覺處理程式碼
    /// </summary>
    public partial class DiarySetTrapList : ContentPage
    {
        /// <summary>
        /// 目前的大頭針
        /// </summary>
        public Pin SelectedPin = new Pin();

        /// <summary> 
        /// 畫面初期化 
        /// </summary>
        public DiarySetTrapList()
        {
            //畫面初期化
            {
                InitializeComponent();

                // Overrides the field initializer, so Map_Clicked sets the map's selection to null
                // until a pin has been tapped.
                SelectedPin = null;

                var data = (this.BindingContext as DiarySetTrapListViewModel);

                if (gmap != null)
                {
                    gmap.UiSettings.MyLocationButtonEnabled = true;
                }

                gmap.PinClicked += Map_PinClicked;

                gmap.MapClicked += Map_Clicked;

                //地標資料寫入地圖
                data.PinChanged += ((sender, e) =>
                {
                    // The pins are rebuilt from scratch each time, so pins dropped from PinList
                    // don't stay on the map.
                    gmap.Pins.Clear();

                    data.PinList.ToList().ForEach(item =>
                    {
                        gmap.Pins.Add(item);
                    });
                });

                //移動地圖螢幕到目前位置
                data.MoveToRegion += ((sender, e) =>
                {
                    gmap.MoveToRegion(data.Region, true);
                });
            }
        }

        /// <summary>
        /// 大頭針被點擊後
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            var data = (this.BindingContext as DiarySetTrapListViewModel);

            //找到需要的大頭針
            data.SetTrapGalleryBlockData.ToList().ForEach(item =>
            {
                // A location named A with owner B gives the title "A(B)", and a pin matches only
                // if its label has that exact form.
                var title = item.TrapGalleryItem.SetupLocationName + "(" + item.TrapGalleryItem.OwnerName + ")";

                if (title == e.Pin.Label)
                {
                    // Coordinates are compared with exact double equality, so they must be the
                    // same values, not just close ones.
                    if (e.Pin.Position.Latitude == item.TrapGalleryItem.Lat)
                    {
                        if (e.Pin.Position.Longitude == item.TrapGalleryItem.Lng)
                        {
                            //View內拉過去
                            TrapGalleryBlockListView.ScrollTo(item, ScrollToPosition.Start, true);

                            // If several items match, each one is scrolled to and passed to
                            // PinTapExec, and the last one stays in SelestPin.
                            data.SelestPin = item;

                            data.PinTapExec(item);
                        }
                    }
                }

            });

            //記錄選取的大頭針
            data.PinList.ToList().ForEach(item =>
            {

                if (item.Label == e.Pin.Label)
                {
                    if (e.Pin.Position.Latitude == item.Position.Latitude)
                    {
                        if (e.Pin.Position.Longitude == item.Position.Longitude)
                        {
                            // If several pins match, the last one wins.
                            SelectedPin = item;
                        }
                    }
                }
            });

            // Marks the tap as handled, which suppresses the map's default pin-tap handling.
            e.Handled = true;
        }

        /// <summary>
        /// 點擊到地圖
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Map_Clicked(object sender, MapClickedEventArgs e)
        {
            try
            {
                // Any exception from this assignment is ignored, and the map keeps its current
                // selection.
                gmap.SelectedPin = SelectedPin;
            }
            catch
            { }
        }
    }
}
