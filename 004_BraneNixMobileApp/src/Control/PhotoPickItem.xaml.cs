/*
 * Shows a tappable photo tile that loads its image from a file path and toggles a check icon. The
 * tap command flips Checked, whose setter updates the icon and raises the matching event carrying
 * PhotoId, so PhotoId should be set before the tile is toggled.
 */
using System;
using BraneNix.Lib.Client.Model;
using BraneNix.MobileApp.Control;
using Prism.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPickItem : ContentView
    {
        private string _ImagePath;
        private bool _Checked;
        private DelegateCommand _Tap;
        const string ICON_CHECK = "far-check-square";
        const string ICON_NOCHECK = "far-square";
        public PhotoPickItem()
        {
            InitializeComponent();
            // The layout binds to the control itself, so XAML bindings such as Tap and FontSize
            // resolve against these properties.
            layout.BindingContext = this;

            // The Large value must parse as a double, or the constructor throws.
            var size = double.Parse(new FontSizeModel(DeviceUtil.GetPlatform()).Large);
            icon.FontSize = size;
        }

        public Guid PhotoId { get; set; }

        public event EventHandler<Guid> OnChecked;
        public event EventHandler<Guid> OnUnchecked;

        /// <summary>
        /// Created once on first read and cached; each run inverts Checked through its setter.
        /// </summary>
        public DelegateCommand Tap => _Tap ?? (_Tap = new DelegateCommand(() =>
        {
             Checked = !Checked;
        }));


        public string ImagePath
        {
            get => _ImagePath;
            set
            {


                _ImagePath = value;
                // A null or empty path clears the image instead of loading a file.
                if (string.IsNullOrEmpty(value))
                {
                    img.Source = null;
                    return;
                }
                img.Source = ImageSource.FromFile(value);
            }
        }
        public bool Checked
        {
            get => _Checked;
            set
            {
                // An event is raised on every assignment, even when the value is unchanged.
                _Checked = value;
                icon.Text = value ? ICON_CHECK : ICON_NOCHECK;
                if(value)
                    OnChecked?.Invoke(this, PhotoId);
                else
                    OnUnchecked?.Invoke(this, PhotoId);
            }
        }

        /// <summary>
        /// Builds a new model on each read.
        /// </summary>
        public FontSizeModel FontSize => new FontSizeModel(DeviceUtil.GetPlatform());
    }
}
