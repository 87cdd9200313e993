/*
 * Shows a title above a container of selectable photo tiles built from a bindable collection of
 * PhotoModel items. Assigning PhotoList, directly or through binding, rebuilds every tile. Each
 * rebuild looks up the logged-in user's image folder and adds one PhotoPickItem per model, using
 * the medium-size file or the Guid.Empty image when that file is missing. Checking or unchecking a
 * tile writes back to the model's Checked flag, so the bound collection carries the selection.
 */
using System;
using Prism.Mvvm;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Xamarin.Forms.Xaml;
using System.Linq;
using HotTotem.RoundedContentView;
using BraneNix.Lib.Client;
using BraneNix.Lib.Client.Data;
using BraneNix.Lib.Client.Model;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPickGallery : ContentView
    {
        public PhotoPickGallery()
        {
            InitializeComponent();

            // Points these elements' bindings at this control's own properties rather than any
            // context inherited from the parent.
            this.lblTitle.BindingContext = this;
            this.flex.BindingContext = this;
        }

        #region [bindable property]

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(propertyName: nameof(Title),
              returnType: typeof(string), declaringType: typeof(PhotoPickGallery),
              defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay,
              propertyChanged: (bindable, oldValue, newValue) =>
              {
                  var control = (PhotoPickGallery)bindable;
                  // Setting the value the property already holds does not raise this callback
                  // again.
                  control.Title = (string)newValue;
              });

        #endregion

        #region [bindable list]

        public ObservableCollection<PhotoModel> PhotoList
        {
            get => (ObservableCollection<PhotoModel>)GetValue(PhotoListProperty);
            set
            {
                SetValue(PhotoListProperty, value);
                // Only assigning a new collection redraws; adding or removing items inside the
                // current collection is not observed here.
                this.drawPhoto();
            }
        }
        public static readonly BindableProperty PhotoListProperty = BindableProperty.Create(
            propertyName: nameof(PhotoList),
            returnType: typeof(ObservableCollection<PhotoModel>),
            declaringType: typeof(PhotoPickGallery),
            defaultValue: new ObservableCollection<PhotoModel>(),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (PhotoPickGallery)bindable;
                // Routes binding-driven changes through the setter so they also trigger drawPhoto.
                control.PhotoList = (ObservableCollection<PhotoModel>)newValue;
            });

        #endregion

        /// <summary>
        /// Builds a new FontSizeModel for the current platform on every read.
        /// </summary>
        public FontSizeModel FontSize {get=> new FontSizeModel (DeviceUtil.GetPlatform ());}


        private void drawPhoto()
        {
            this.flex.Children.Clear();
            // Resolves the current user from the database on each redraw to find that user's photo
            // folder.
            var userId = new DataUtil(Config.DatabaseFilePath).CurrentLoggedInInfo.UserId;
            var imgMan = new ImageManager(Config.UserFilePath(userId));

            var photoList = this.PhotoList;
            if (photoList == null)
            {
                return;
            }

            // Iterates a snapshot list of the collection.
            photoList.ToList().ForEach(item =>
            {
                var picker = new PhotoPickItem
                {
                    Padding = 0,
                    Margin = 0,
                    WidthRequest= this.flex.Width/4,
                    HeightRequest= this.flex.Width/4,
                    PhotoId = item.PhotoId,
                    Checked = item.Checked
                };

                var imginfo = imgMan.PhotoFileInfo(item.PhotoId,PhotoSize.M);
                if (imginfo.Exists)
                {
                    picker.ImagePath = imginfo.FullName;
                }
                else
                {
                    imginfo = imgMan.PhotoFileInfo(Guid.Empty,PhotoSize.M);
                    picker.ImagePath = imginfo.FullName;
                }

                // Each handler captures its own item, so a tile updates only the model it was
                // built from.
                picker.OnChecked += (sender, photoId) => item.Checked = true;
                picker.OnUnchecked += (sender, photoId) => item.Checked = false;

                this.flex.Children.Add(picker);
            });
        }

        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        public class PhotoModel : BindableBase
        {
            private Guid _PhotoId;
            public Guid PhotoId
            {
                get => _PhotoId;
                set => SetProperty(ref _PhotoId, value);
            }

            private bool _Checked;
            public bool Checked
            {
                get => _Checked;
                set => SetProperty(ref _Checked, value);
            }

            private string _ImagePath;
            public string ImagePath
            {
                get => _ImagePath;
                set => SetProperty(ref _ImagePath, value);
            }
        }

    }
}
