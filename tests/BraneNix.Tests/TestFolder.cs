using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraneNix.Tests
{
    /// <summary>
    /// Gives each test a data folder of its own: the app keeps its database, photos and settings
    /// under LocalApplicationData, which follows XDG_DATA_HOME.
    /// </summary>
    public static class TestFolder
    {
        public static string New()
        {
            var dir = Path.Combine(Path.GetTempPath(), "branenix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            return dir;
        }
    }
}
