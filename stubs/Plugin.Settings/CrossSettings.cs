// Stand-in for the Plugin.Settings library: key/value settings kept in a JSON file under
// LocalApplicationData/BraneNix (read again on each call, so a changed data folder is followed).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings
{
    public interface ISettings
    {
        bool AddOrUpdateValue<T>(string key, T value);
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool Contains(string key);
        void Remove(string key);
    }

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static readonly object Gate = new object();

        static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "BraneNix", "settings.json");

        static Dictionary<string, string> Load()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        static void Store(Dictionary<string, string> values)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(values));
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = Convert.ToString(value is DateTime d ? d.ToString("o") : (object)value, CultureInfo.InvariantCulture);
                Store(values);
                return true;
            }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (Gate)
            {
                if (!Load().TryGetValue(key, out var text) || text == null)
                {
                    return defaultValue;
                }
                if (typeof(T) == typeof(Guid))
                {
                    return (T)(object)Guid.Parse(text);
                }
                if (typeof(T) == typeof(DateTime))
                {
                    return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        public bool Contains(string key)
        {
            lock (Gate)
            {
                return Load().ContainsKey(key);
            }
        }

        public void Remove(string key)
        {
            lock (Gate)
            {
                var values = Load();
                if (values.Remove(key))
                {
                    Store(values);
                }
            }
        }
    }
}
