using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using BraneNix.Lib.Client;
using BraneNix.Lib.Core;

namespace BraneNix.MobileApp.UIHelper
{
    /// <summary>
    /// Turns a ComplexPhotoId into the image of its file in the owner's photo folder
    /// (Config.UserFilePath(UserId)/photo). A list of ids shows its first one. A photo whose file
    /// is not stored here shows the Guid.Empty "no photo" file of the same size, as the galleries
    /// do. Null or an empty list gives null, so the image's placeholder stays.
    /// </summary>
    public class PhotoFileLoaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ComplexPhotoId photo = null;
            if (value is ComplexPhotoId)
                photo = (ComplexPhotoId)value;
            else if (value is IEnumerable<ComplexPhotoId>)
                photo = ((IEnumerable<ComplexPhotoId>)value).FirstOrDefault();

            if (photo == null)
                return null;

            var imgMan = new ImageManager(Config.UserFilePath(photo.UserId));
            var file = imgMan.PhotoFileInfo(photo.PhotoId, photo.Size);
            if (!file.Exists)
            {
                file = imgMan.PhotoFileInfo(Guid.Empty, photo.Size);
            }
            return ImageSource.FromFile(file.FullName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
