/*
 * Code-behind for a map page that ties Google Maps pins to a list of trap entries held by its view
 * model. The constructor subscribes to view-model events that rebuild the pins and move the
 * camera. Tapping a pin finds the list entry with the same label and coordinates, scrolls to it
 * and tells the view model, and it also remembers the matching map pin. A later tap on the map
 * selects that remembered pin again.
 */
using BraneNix.MobileApp.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Bindings;
using Xamarin.Forms.Xaml;
//CM
using Xamarin.Essentials;
using Prism.Navigation;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]    public partial class DiarySetTrapSelect : ContentPage
    {

        public Pin SelectedPin = new Pin();
        public DiarySetTrapSelect()
        {
            InitializeComponent();
            TrapGalleryBlockListView.ItemTemplate = new DataTemplate(new TrapCellTemplate(this).LoadDataTemplate);
            SelectedPin = null;
            // BindingContext must already hold the view model once InitializeComponent returns;
            // otherwise data is null and the subscriptions below throw.
            var data = (BindingContext as DiarySetTrapSelectViewModel);
            gmap.PinClicked += Map_PinClicked;
            gmap.MapClicked += Map_Clicked;
            data.PinChanged += (sender, e) =>
            {
                // Clearing first keeps repeated PinChanged events from stacking duplicate pins. A
                // pin whose Add throws is skipped and the rest are still added.
                gmap.Pins.Clear();
                data.PinList.ToList().ForEach(item =>
                {
                    try
                    {
                        gmap.Pins.Add(item);
                    }
                    catch (Exception) { }
                });
            };
            data.MoveToRegion += (sender, e) =>
            {
                gmap.MoveToRegion(data.Region, true);
            };
        }
        void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            var data = (BindingContext as DiarySetTrapSelectViewModel);
            data.SetTrapGalleryBlockData.ToList().ForEach(item =>
            {
                // Entries match on the label "SetupLocationName(OwnerName)", for example
                // "Gate(Ops)", and on exact latitude and longitude equality.
                if (item.TrapGalleryItem.SetupLocationName + "(" + item.TrapGalleryItem.OwnerName + ")" == e.Pin.Label)
                {
                    if (e.Pin.Position.Latitude == item.TrapGalleryItem.Lat)
                    {
                        if (e.Pin.Position.Longitude == item.TrapGalleryItem.Lng)
                        {
                            // Every match runs this, so with duplicate entries the last one ends
                            // up as SelestPin.
                            this.TrapGalleryBlockListView.ScrollTo(item, ScrollToPosition.Start, true);
                            data.SelestPin = item;
                            data.PinTapExec(item);
                        }
                    }
                }
            });
            data.PinList.ToList().ForEach(item =>
            {
                if (item.Label == e.Pin.Label)
                {
                    if (e.Pin.Position.Latitude == item.Position.Latitude)
                    {
                        if (e.Pin.Position.Longitude == item.Position.Longitude)
                        {
                            SelectedPin = item;
                        }
                    }
                }
            });
            // Marking the event handled suppresses the map's default pin-tap behaviour.
            e.Handled = true;
        }
        void Map_Clicked(object sender, MapClickedEventArgs e)
        {
            try
            {
                // Before any pin is tapped SelectedPin is null, so this clears the selection.
                gmap.SelectedPin = SelectedPin;
            }
            catch { }
        }
    }
}
