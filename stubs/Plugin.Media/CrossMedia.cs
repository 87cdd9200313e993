// Stand-in for the Plugin.Media library: the person holding the phone takes or picks a photo by
// typing the path of an image file on standard input; the file is copied where the plugin would
// store it (the options' folder under LocalApplicationData/BraneNix) and returned as a MediaFile.
// An empty line or the end of input cancels (null).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class MediaImplementation
    {
        private static string AppDataDirectory =>
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BraneNix");

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var source = await AskForImage("Camera: path of the photo taken (empty line cancels)?");
            if (source == null)
            {
                return null;
            }
            var folder = System.IO.Path.Combine(AppDataDirectory, options?.Directory ?? "");
            var name = string.IsNullOrEmpty(options?.Name) ? System.IO.Path.GetFileName(source) : options.Name;
            return new MediaFile(CopyUnique(source, folder, name));
        }

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            var source = await AskForImage("Album: path of the photo picked (empty line cancels)?");
            if (source == null)
            {
                return null;
            }
            var folder = System.IO.Path.Combine(AppDataDirectory, "temp");
            return new MediaFile(CopyUnique(source, folder, System.IO.Path.GetFileName(source)));
        }

        // Reads one line; null when the user cancels (empty line or end of input).
        private static Task<string> AskForImage(string prompt)
        {
            return Task.Run(() =>
            {
                Console.WriteLine(prompt);
                var line = Console.In.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(line))
                {
                    return null;
                }
                if (!File.Exists(line))
                {
                    throw new FileNotFoundException("No image file at " + line, line);
                }
                return line;
            });
        }

        private static string CopyUnique(string source, string folder, string name)
        {
            Directory.CreateDirectory(folder);
            var baseName = System.IO.Path.GetFileNameWithoutExtension(name);
            var ext = System.IO.Path.GetExtension(name);
            var dest = System.IO.Path.Combine(folder, name);
            for (int i = 1; File.Exists(dest); i++)
            {
                dest = System.IO.Path.Combine(folder, $"{baseName}_{i}{ext}");
            }
            File.Copy(source, dest);
            return dest;
        }
    }

    public static class CrossMedia
    {
        public static bool IsSupported => true;

        public static MediaImplementation Current { get; } = new MediaImplementation();
    }
}
