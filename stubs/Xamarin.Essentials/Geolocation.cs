// Stand-in for Xamarin.Essentials' Geolocation, Location, GeolocationRequest and
// GeolocationAccuracy: the fix is StandIn.Location (null = no fix).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        /// <summary>
        /// The accuracy and timeout of the request are ignored and the answer comes at once,
        /// whereas the device call waits up to the timeout for a fix.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var fix = StandIn.Location;
            return Task.FromResult(fix == null ? null : new Location(fix.Latitude, fix.Longitude));
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }
}
