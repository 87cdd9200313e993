/*
 * Rebuilds the map's pins from the view model's pin list each time the view model raises its
 * pin-changed event.
 */
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using System.Linq;
using BraneNix.MobileApp.ViewModels;
using System;

namespace BraneNix.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiaryPick : Xamarin.Forms.ContentPage
    {
        public DiaryPick()
        {
            InitializeComponent();

            var data = BindingContext as DiaryPickViewModel;
            data.PinChanged += delegate (object sender, EventArgs e)
            {
                // Clearing first drops pins no longer listed and avoids duplicating those still
                // present.
                gmap.Pins.Clear();
                data.PinList.ToList().ForEach(item => gmap.Pins.Add(item));
            };
        }
    }
}
