// Stand-in for the Xamarin.Forms.GoogleMaps library: a marker picture (its id and bytes) made from a stream.
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string id, byte[] data)
        {
            Id = id;
            Data = data;
        }

        public string Id { get; }

        public byte[] Data { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromStream(Stream stream, string id = null)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return new BitmapDescriptor(id, buffer.ToArray());
        }
    }
}
