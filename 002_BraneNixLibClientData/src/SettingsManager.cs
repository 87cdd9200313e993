/*
 * Persists values under string keys in the settings store exposed by CrossSettings.Current. Each
 * Save overload writes the value when it has one and removes the key when given null, so a stored
 * null and a missing key look the same. The ReadAs methods and Read<T> check Contains first and
 * return null for a missing key. Callers can therefore tell a stored 0 or false apart from nothing
 * stored. Class instances go through Save<T> and Read<T>, which keep them as JSON strings;
 * DataUtil uses this pair for all its properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Plugin.Settings;

namespace BraneNix.Lib.Client.Data
{
    public static class SettingsManager
    {
        /// <summary>
        /// Nullable so that passing null removes the key instead of storing a default; ReadAsInt is
        /// the matching reader.
        /// </summary>
        public static void Save(string Key, int? Src)
        {
            if (Src.HasValue)
            {
                CrossSettings.Current.AddOrUpdateValue(Key, Src.Value);
            }
            else
            {
                CrossSettings.Current.Remove(Key);
            }
        }
        public static void Save(string Key, long? Src)
        {
            if (Src.HasValue)
            {
                CrossSettings.Current.AddOrUpdateValue(Key, Src.Value);
            }
            else
            {
                CrossSettings.Current.Remove(Key);
            }
        }
        public static void Save(string Key, double? Src)
        {
            if (Src.HasValue)
            {
                CrossSettings.Current.AddOrUpdateValue(Key, Src.Value);
            }
            else
            {
                CrossSettings.Current.Remove(Key);
            }
        }
        /// <summary>
        /// Strings are stored as they are. This non-generic overload is a better match than
        /// Save&lt;T&gt;, so a string argument is never JSON-encoded.
        /// </summary>
        public static void Save(string Key, String Src)
        {
            if(Src != null)
            {
                CrossSettings.Current.AddOrUpdateValue(Key, Src);
            }
            else
            {
                CrossSettings.Current.Remove(Key);
            }
        }
        public static void Save(string Key, DateTime? Src)
        {
            if (Src.HasValue)
            {
                CrossSettings.Current.AddOrUpdateValue(Key, Src.Value);
            }
            else
            {
                CrossSettings.Current.Remove(Key);
            }
        }
        public static void Save(string Key, bool? Src)
        {
            if (Src.HasValue)
            {
                CrossSettings.Current.AddOrUpdateValue(Key, Src.Value);
            }
            else
            {
                CrossSettings.Current.Remove(Key);
            }
        }
        public static void Save(string Key, float? Src)
        {
            if (Src.HasValue)
            {
                CrossSettings.Current.AddOrUpdateValue(Key, Src.Value);
            }
            else
            {
                CrossSettings.Current.Remove(Key);
            }
        }
        public static void Save(string Key, decimal? Src)
        {
            if (Src.HasValue)
            {
                CrossSettings.Current.AddOrUpdateValue(Key, Src.Value);
            }
            else
            {
                CrossSettings.Current.Remove(Key);
            }
        }
        public static void Save(string Key, Guid? Src)
        {
            if (Src.HasValue)
            {
                CrossSettings.Current.AddOrUpdateValue(Key, Src.Value);
            }
            else
            {
                CrossSettings.Current.Remove(Key);
            }

        }
        /// <summary>
        /// The JSON text is stored like any plain string, so ReadAsString on the same key returns
        /// the raw JSON.
        /// </summary>
        public static void Save<T>(string Key, T Src) where T : class
        {
            if(Src != null)
            {
                var json = JsonConvert.SerializeObject(Src);
                CrossSettings.Current.AddOrUpdateValue(Key, json);
            }
            else
            {
                CrossSettings.Current.Remove(Key);
            }
        }
        /// <summary>
        /// Contains has already confirmed the key, so the default 0 only selects the int overload;
        /// the stored value is what comes back.
        /// </summary>
        public static int? ReadAsInt(string Key)
        {
            if (CrossSettings.Current.Contains(Key))
            {
                return CrossSettings.Current.GetValueOrDefault(Key, 0);
            }
            return null;
        }
        public static long? ReadAsLong(string Key)
        {
            if (CrossSettings.Current.Contains(Key))
            {
                return CrossSettings.Current.GetValueOrDefault(Key, 0L);
            }
            return null;
        }
        /// <summary>
        /// NaN, like 0 for the integer readers, is a fallback that is not returned once Contains
        /// has succeeded.
        /// </summary>
        public static double? ReadAsDouble(string Key)
        {
            if (CrossSettings.Current.Contains(Key))
            {
                return CrossSettings.Current.GetValueOrDefault(Key, Double.NaN);
            }
            return null;
        }
        /// <summary>
        /// A stored empty string comes back as empty, while a missing key gives null.
        /// </summary>
        public static string ReadAsString(string Key)
        {
            if (CrossSettings.Current.Contains(Key))
            {
                return CrossSettings.Current.GetValueOrDefault(Key, string.Empty);
            }
            return null;
        }
        public static DateTime? ReadAsDateTime(string Key)
        {
            if (CrossSettings.Current.Contains(Key))
            {
                return CrossSettings.Current.GetValueOrDefault(Key, DateTime.MinValue);
            }
            return null;
        }
        public static Guid? ReadAsGuid(string Key)
        {
            if (CrossSettings.Current.Contains(Key))
            {
                return CrossSettings.Current.GetValueOrDefault(Key, Guid.Empty);
            }
            return null;
        }
        public static decimal? ReadAsDecimal(string Key)
        {
            if (CrossSettings.Current.Contains(Key))
            {
                return CrossSettings.Current.GetValueOrDefault(Key, decimal.Zero);
            }
            return null;
        }
        public static bool? ReadAsBool(string Key)
        {
            if (CrossSettings.Current.Contains(Key))
            {
                return CrossSettings.Current.GetValueOrDefault(Key, false);
            }
            return null;
        }
        public static float? ReadAsFloat(string Key)
        {
            if (CrossSettings.Current.Contains(Key))
            {
                return CrossSettings.Current.GetValueOrDefault(Key, float.NaN);
            }
            return null;
        }
        /// <summary>
        /// A missing key and a stored empty string both give null; otherwise the JSON is
        /// deserialized into T. Text that is not valid JSON makes DeserializeObject throw, and the
        /// exception reaches the caller.
        /// </summary>
        public static T Read<T>(string Key) where T : class
        {
            if (CrossSettings.Current.Contains(Key))
            {
                var json = CrossSettings.Current.GetValueOrDefault(Key, string.Empty);
                return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);
            }
            return null;
        }
    }
}
