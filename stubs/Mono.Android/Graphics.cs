// Stand-in for Mono.Android's Android.Graphics bitmaps: decoding, scaling and compressing handed on to SixLabors.ImageSharp.
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Processing.Processors.Transforms;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(Image<Rgba32> image)
        {
            Image = image;
        }

        internal Image<Rgba32> Image { get; }

        public int Width => Image.Width;

        public int Height => Image.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            IResampler sampler = filter ? KnownResamplers.Bicubic : KnownResamplers.NearestNeighbor;
            return new Bitmap(src.Image.Clone(x => x.Resize(dstWidth, dstHeight, sampler)));
        }

        /// <summary>Writes the bitmap in the format at the quality (0-100).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            Image.Save(stream, format.CreateEncoder(quality));
            return true;
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Webp = new CompressFormat();

            private CompressFormat()
            {
            }

            internal IImageEncoder CreateEncoder(int quality) => new WebpEncoder { Quality = quality };
        }
    }

    public static class BitmapFactory
    {
        /// <summary>The decoded image, or null when the stream holds no image that can be decoded.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            try
            {
                return new Bitmap(SixLabors.ImageSharp.Image.Load<Rgba32>(stream));
            }
            catch (UnknownImageFormatException)
            {
                return null;
            }
            catch (InvalidImageContentException)
            {
                return null;
            }
        }
    }
}
