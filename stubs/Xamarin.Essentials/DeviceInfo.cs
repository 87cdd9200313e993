// Stand-in for Xamarin.Essentials DeviceInfo and DeviceDisplay: an Android phone (the host stood
// in for) whose model, maker, name and version come from the machine the program runs on.
using System;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name ?? "";
    }

    public readonly struct DeviceIdiom
    {
        private readonly string name;

        private DeviceIdiom(string name)
        {
            this.name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => name ?? "";
    }

    public enum DeviceType
    {
        Physical,
        Virtual
    }

    public static class DeviceInfo
    {
        public static string Model => RuntimeInformation.OSDescription;

        public static string Manufacturer => Environment.OSVersion.Platform.ToString();

        public static string Name => Environment.MachineName;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        // The phone is stood in for by a program, not a handset.
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public readonly struct DisplayInfo
    {
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo();
    }
}
