// Stand-in for Mono.Android's Android.OS and Android.Runtime: Bundle, and the binding attributes and resource id hook.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool IsEmpty => values.Count == 0;

        public string GetString(string key) => values.TryGetValue(key, out object value) ? value as string : null;

        public void PutString(string key, string value)
        {
            values[key] = value;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        // The app's resource ids are constants here; nothing to update.
        public static void UpdateIdValues()
        {
        }
    }
}
