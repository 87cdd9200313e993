// Stand-in for Mono.Android's Android.Provider.Settings: the device's Android ID.
using System;
using System.IO;
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The Android ID is the environment variable BRANENIX_DEVICE_ID, else an id made once
            /// and kept in LocalApplicationData/BraneNix/device-id, so each data folder is a device.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                if (resolver == null)
                {
                    throw new ArgumentNullException(nameof(resolver));
                }
                if (name != AndroidId)
                {
                    return null;
                }
                string id = Environment.GetEnvironmentVariable("BRANENIX_DEVICE_ID");
                if (!string.IsNullOrEmpty(id))
                {
                    return id;
                }
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BraneNix");
                string file = Path.Combine(folder, "device-id");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                }
                return File.ReadAllText(file).Trim();
            }
        }
    }
}
