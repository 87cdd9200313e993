// Stand-in for Xamarin.Essentials VersionTracking: the version of the app assembly
// (BraneNix.MobileApp) among the loaded assemblies, 1.0.0 when it is not loaded.
using System;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private static Version version;

        public static void Track()
        {
            var app = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == "BraneNix.MobileApp");
            version = app?.GetName().Version ?? new Version(1, 0, 0, 0);
        }

        public static string CurrentVersion
        {
            get
            {
                if (version == null) Track();
                return $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}";
            }
        }

        public static string CurrentBuild
        {
            get
            {
                if (version == null) Track();
                return Math.Max(version.Revision, 0).ToString();
            }
        }
    }
}
