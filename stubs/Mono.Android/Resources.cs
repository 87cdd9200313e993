// Stand-in for Mono.Android's resources: Android.Resource ids, Android.Content.Res.Resources and the display metrics of a phone.
using System.Collections.Generic;
using Android.Util;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
        }

        public sealed class String
        {
            public const int Cancel = 0x01040000;
            public const int Ok = 0x0104000a;
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The resources of a 1080 x 2400 phone at density 3.0 (360 x 800 dp).</summary>
    public class Resources
    {
        private const int StatusBarHeight = 0x01050000;

        private static readonly Dictionary<(string, string, string), int> Identifiers = new Dictionary<(string, string, string), int>
        {
            { ("status_bar_height", "dimen", "android"), StatusBarHeight },
        };

        private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
        {
            { Android.Resource.String.Ok, "OK" },
            { Android.Resource.String.Cancel, "Cancel" },
        };

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 2400, Density = 3.0f };

        /// <summary>The id of a named resource, 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            Identifiers.TryGetValue((name, defType, defPackage), out int id) ? id : 0;

        public int GetDimensionPixelSize(int id)
        {
            if (id == StatusBarHeight)
            {
                return (int)(24 * DisplayMetrics.Density);
            }
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public string GetString(int id) =>
            Strings.TryGetValue(id, out string text) ? text : throw new NotFoundException("String resource ID #0x" + id.ToString("x"));

        public class NotFoundException : System.Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}
