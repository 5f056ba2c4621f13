// Stand-in for the phone's device services: DeviceExtendedProperties (the machine's name, and a 20-byte unique id
// derived from it), Microsoft.Devices.Environment (an emulator), the phone's network type (Wi-Fi) and
// GeoCoordinateWatcher, whose position comes from the setting PHONE_LOCATION=latitude,longitude.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DeviceName":
                    return System.Environment.MachineName;
                case "DeviceUniqueId":
                    return SHA1.HashData(Encoding.UTF8.GetBytes(System.Environment.MachineName));
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(propertyName));
            }
        }
    }
}

namespace Microsoft.Devices
{
    public enum DeviceType
    {
        Device,
        Emulator
    }

    public static class Environment
    {
        public static DeviceType DeviceType
        {
            // This is fixed at Emulator, whereas on the phone it reports Device on real hardware.
            get { return DeviceType.Emulator; }
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        Ethernet,
        Wireless80211
    }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            // This is fixed at Wi-Fi, whereas on the phone it reports the connection actually in
            // use, which can also be none.
            get { return NetworkInterfaceType.Wireless80211; }
        }
    }
}

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate(double.NaN, double.NaN);

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool IsUnknown
        {
            get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); }
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T location)
        {
            Location = location;
        }

        public T Location { get; }
    }

    public class GeoCoordinateWatcher
    {
        public GeoPosition<GeoCoordinate> Position { get; private set; } =
            new GeoPosition<GeoCoordinate>(GeoCoordinate.Unknown);

        /// <summary>
        /// Both arguments are ignored, and nothing waits for a fix; only the setting is read.
        /// </summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            string[] parts = (System.Environment.GetEnvironmentVariable("PHONE_LOCATION") ?? "").Split(',');
            double latitude, longitude;
            if (parts.Length != 2
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
                return false;
            Position = new GeoPosition<GeoCoordinate>(new GeoCoordinate(latitude, longitude));
            return true;
        }

        public void Stop()
        {
        }
    }
}
