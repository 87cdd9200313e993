/*
 * A Xamarin.Forms view that sizes its label from a platform-specific font size model and forwards
 * image taps to a bindable command. The constructor loads the XAML before it touches Label1.
 */
using AiForms.Layouts;
using BraneNix.Lib.Core;
using Prism.Mvvm;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneNix.MobileApp.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrapGalleryView : ContentView
    {
        public ICommand TrapGalleryCommand
        {
            get
            {
                return (ICommand)GetValue(TrapGalleryCommandProperty);
            }
            set
            {
                SetValue(TrapGalleryCommandProperty, value);
            }
        }

        /// <summary>
        /// Bindable so a page can supply the command from XAML; it defaults to null and flows one
        /// way into the view.
        /// </summary>
        public static BindableProperty TrapGalleryCommandProperty = BindableProperty.Create(propertyName: nameof(TrapGalleryCommand), returnType: typeof(ICommand),
       declaringType: typeof(TrapGalleryView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);

        public TrapGalleryView()
        {
            InitializeComponent();
            BraneNix.Lib.Client.Model.FontSizeModel fsm = new Lib.Client.Model.FontSizeModel(DeviceUtil.GetPlatform());
            // Medium and Large are strings, and double.Parse throws on non-numeric text, which
            // makes the constructor fail.
            double fontSizeMedium = double.Parse(fsm.Medium);
            double fontSizeLarge = double.Parse(fsm.Large);
            Label1.FontSize = fontSizeMedium;
        }
        private void OnClickImage(object sender, EventArgs e)
        {
            // The tapped element is passed as the command parameter; with no command bound, a tap
            // does nothing.
            TrapGalleryCommand?.Execute(sender);
        }

        public BraneNix.Lib.Client.Model.FontSizeModel FontSize
        {
            get
            {
                // Builds a new model on every read instead of caching one.
                return new Lib.Client.Model.FontSizeModel(DeviceUtil.GetPlatform());
            }
        }
    }

}
