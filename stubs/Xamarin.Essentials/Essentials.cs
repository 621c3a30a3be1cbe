// Stand-in for Xamarin.Essentials: the phone's display, device and network, answered with a
// phone's values; a test or the head may change them (for example no Internet).
using System;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// A job may set this here; in Xamarin.Essentials it is read-only and reflects the device.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2340, 3);

        public static bool KeepScreenOn { get; set; }
    }

    public readonly struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static Version Version { get; set; } = new Version(13, 0);

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Manufacturer { get; set; } = "Generic";

        public static string Model { get; set; } = Environment.MachineName;
    }
}
