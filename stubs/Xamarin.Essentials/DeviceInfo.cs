// Stand-in for Xamarin.Essentials' DeviceInfo and its DeviceIdiom, DeviceType and DevicePlatform
// types: a fixed description of an Android phone (the one the app runs on here).
namespace Xamarin.Essentials
{
    /// <summary>
    /// Every property returns a constant here; Xamarin.Essentials reads these values from the
    /// running device instead.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Manufacturer => "AppPos";
        public static string Model => "Stand-in";
        public static string Name => "AppPos stand-in device";
        public static string VersionString => "11";
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public readonly struct DeviceIdiom
    {
        private readonly string name;

        private DeviceIdiom(string name) { this.name = name; }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");

        public override string ToString() => name ?? "Unknown";
    }

    public readonly struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name) { this.name = name; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public override string ToString() => name ?? "Unknown";
    }
}
