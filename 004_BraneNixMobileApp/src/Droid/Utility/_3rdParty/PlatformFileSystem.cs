/*
 * Decodes an image file into an Android bitmap, shrinks it by a factor from the registered image
 * edit service, rotates it through the same service, and writes the result as WebP to the
 * destination path.
 */
using System.IO;
using ImageEdit.Abstractions;
using Xamarin.Forms;

namespace BraneNix.MobileApp.Droid.Utility._3rdParty
{
    public class PlatformFileSystem : IFileSystem
    {
        public Stream OpenFile(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        public void Resize((double x, double y) toSize, (double x, double y) fromSize, string fromPath, string toPath)
        {
            // The two sizes only feed this factor; the output dimensions come from the decoded
            // bitmap itself.
            var scaleFactor = DependencyService.Get<IImageEdit>().GetScaleFactor((int)fromSize.x, (int)fromSize.y, (int)toSize.x, (int)toSize.y);
            Android.Graphics.Bitmap bmp = Android.Graphics.BitmapFactory.DecodeStream(OpenFile(fromPath));
            // Each side is divided by the factor, so a factor of 2 turns a 4000x3000 image into
            // 2000x1500.
            Android.Graphics.Bitmap dest = Android.Graphics.Bitmap.CreateScaledBitmap(
                bmp,
                (int)(bmp.Width * (1 / scaleFactor)),
                (int)(bmp.Height * (1 / scaleFactor)),
                true);
            Android.Graphics.Bitmap rotatedDest = DependencyService.Get<IImageEdit>().RotateBitmap(dest);
            using (FileStream out1 = new FileStream(toPath, FileMode.Create))
            {
                // WebP at quality 80; FileMode.Create above replaces any file already at the
                // destination path.
                rotatedDest.Compress(Android.Graphics.Bitmap.CompressFormat.Webp, 80, out1);
            }
        }
    }

    /// <summary>The image edit service Resize asks for: the scale divisor and the rotation to apply.</summary>
    public interface IImageEdit
    {
        double GetScaleFactor(int fromWidth, int fromHeight, int toWidth, int toHeight);

        Android.Graphics.Bitmap RotateBitmap(Android.Graphics.Bitmap bitmap);
    }
}
