/*
 * Shows a gallery block's date, marker and map label, sized from the platform font model, and
 * forwards image and map taps to commands the host binds, so the view holds no navigation logic.
 */
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Core;
using BraneNix.MobileApp.ViewModels;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryView : ContentView
    {
        /// <summary>
        /// Left unbound it stays null, and image taps then do nothing.
        /// </summary>
        public static BindableProperty GalleryCommandProperty =
            BindableProperty.Create("GalleryCommand", typeof(ICommand), typeof(GalleryView));

        public static BindableProperty MapCommandProperty =
            BindableProperty.Create("MapCommand", typeof(ICommand), typeof(GalleryView));

        public ICommand GalleryCommand
        {
            get { return (ICommand)GetValue(GalleryCommandProperty); }
            set { SetValue(GalleryCommandProperty, value); }
        }

        public ICommand MapCommand
        {
            get { return (ICommand)GetValue(MapCommandProperty); }
            set { SetValue(MapCommandProperty, value); }
        }

        /// <summary>
        /// Builds a fresh model on every read.
        /// </summary>
        public Lib.Client.Model.FontSizeModel FontSize => new Lib.Client.Model.FontSizeModel(DeviceUtil.GetPlatform());

        public GalleryView()
        {
            InitializeComponent();
            var s = new Lib.Client.Model.FontSizeModel(DeviceUtil.GetPlatform());

            // The model's sizes are strings; a non-numeric one throws here and construction fails.
            var smallFontSize = double.Parse(s.Medium);
            var mediumFontSize = double.Parse(s.Large);

            groupDate.FontSize = mediumFontSize;
            groupMarker.FontSize = mediumFontSize;
            groupMapLabel.FontSize = smallFontSize;

        }

        void OnClickImage(object sender, EventArgs e)
        {
            if (GalleryCommand != null)
            {
                // Passes the tapped element, not the bound data; CanExecute is never checked.
                GalleryCommand.Execute(sender);
            }
        }

        void OnClickMap(object sender, EventArgs e)
        {
            var context = BindingContext;
            if (MapCommand != null)
            {
                // Throws if the BindingContext is not a GalleryBlock; a null context passes as
                // null.
                MapCommand.Execute((DiaryListViewModel.GalleryBlock)context);
            }
        }
    }
}
