// Stand-in for Xamarin.Essentials' Connectivity, NetworkAccess and ConnectionProfile: the
// network state is whatever StandIn.NetworkAccess / StandIn.ConnectionProfiles say.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => StandIn.NetworkAccess;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => (StandIn.ConnectionProfiles ?? Enumerable.Empty<ConnectionProfile>()).ToList();
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }
}
