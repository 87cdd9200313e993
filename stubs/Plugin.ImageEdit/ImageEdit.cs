// Stand-in for the Plugin.ImageEdit library: the image is loaded, resized and encoded by
// SixLabors.ImageSharp.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.ImageEdit.Abstractions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace Plugin.ImageEdit.Abstractions
{
    public interface IEditableImage : IDisposable
    {
        // Scales the image so that its longer side is maxLength pixels, keeping its proportions.
        IEditableImage Resize(int maxLength);

        byte[] ToJpeg();
    }
}

namespace Plugin.ImageEdit
{
    public class ImageEditImplementation
    {
        public Task<IEditableImage> CreateImageAsync(Stream stream)
        {
            return Task.FromResult<IEditableImage>(new EditableImage(Image.Load(stream)));
        }

        private sealed class EditableImage : IEditableImage
        {
            private readonly Image image;

            public EditableImage(Image image)
            {
                this.image = image;
            }

            public IEditableImage Resize(int maxLength)
            {
                var scale = (double)maxLength / Math.Max(image.Width, image.Height);
                var width = Math.Max(1, (int)Math.Round(image.Width * scale));
                var height = Math.Max(1, (int)Math.Round(image.Height * scale));
                image.Mutate(x => x.Resize(width, height));
                return this;
            }

            public byte[] ToJpeg()
            {
                using (var ms = new MemoryStream())
                {
                    image.SaveAsJpeg(ms);
                    return ms.ToArray();
                }
            }

            public void Dispose()
            {
                image.Dispose();
            }
        }
    }

    public static class CrossImageEdit
    {
        public static ImageEditImplementation Current { get; } = new ImageEditImplementation();
    }
}
