// The test knobs of this Xamarin.Essentials stand-in (no counterpart in Xamarin.Essentials).
// Tests and the launcher set these to play the device and its user:
//   NetworkAccess       what Connectivity.NetworkAccess reports (default Internet).
//   ConnectionProfiles  what Connectivity.ConnectionProfiles reports (default Cellular only, so
//                       NetworkAccess = None alone takes the device offline for the app, which
//                       also counts a WiFi profile as online).
//   LocationWhenInUse   answer of Permissions for LocationWhenInUse, checked and requested (default Granted).
//   ContactsRead        answer of Permissions for ContactsRead, checked and requested (default Granted).
//   Location            the fix Geolocation.GetLocationAsync returns (default Abidjan; null = no fix).
//   PickedContact       what Contacts.PickContactAsync returns (default null = the user cancelled).
//   CanOpen             what Launcher.TryOpenAsync answers (default true: an app handles the URI).
//   Opened              one line per Launcher / Browser / PhoneDialer / Share call, in order,
//                       e.g. "Launcher: tel:...", "Browser: https://...", "PhoneDialer: 0707...",
//                       "Share: <title> | <text> | <uri>"; each line is also written to Console.
//   Reset()             puts every knob back to its default and empties Opened.
// Preferences have no knob: they live in <app data folder>/preferences.json, the app data folder
// being $APPPOS_DATA when set, else LocalApplicationData/AppPos.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class StandIn
    {
        private static readonly List<string> opened = new List<string>();

        static StandIn()
        {
            Reset();
        }

        public static NetworkAccess NetworkAccess { get; set; }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles { get; set; }

        public static PermissionStatus LocationWhenInUse { get; set; }

        public static PermissionStatus ContactsRead { get; set; }

        public static Location Location { get; set; }

        public static Contact PickedContact { get; set; }

        public static bool CanOpen { get; set; }

        /// <summary>A copy of the recorded lines, oldest first.</summary>
        public static IReadOnlyList<string> Opened
        {
            get
            {
                lock (opened)
                {
                    return opened.ToArray();
                }
            }
        }

        public static void Reset()
        {
            NetworkAccess = NetworkAccess.Internet;
            ConnectionProfiles = new[] { ConnectionProfile.Cellular };
            LocationWhenInUse = PermissionStatus.Granted;
            ContactsRead = PermissionStatus.Granted;
            Location = new Location(5.3599517, -4.0082563);
            PickedContact = null;
            CanOpen = true;
            lock (opened)
            {
                opened.Clear();
            }
        }

        internal static void Record(string line)
        {
            lock (opened)
            {
                opened.Add(line);
            }
            Console.WriteLine(line);
        }
    }
}
