// Stand-in for the Plugin.Media library: the options and the media file the app handles.
using System;

namespace Plugin.Media.Abstractions
{
    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTime Timestamp { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        // Folder under the app's data folder where the shot is stored.
        public string Directory { get; set; }

        // File name of the shot; made unique if a file of that name is already there.
        public string Name { get; set; }

        public bool SaveToAlbum { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public Location Location { get; set; }

        public bool SaveMetaData { get; set; } = true;
    }

    public class PickMediaOptions
    {
    }

    public sealed class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        // The stored copy of the photo.
        public string Path { get; }

        public void Dispose()
        {
        }
    }
}
