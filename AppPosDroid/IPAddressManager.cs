/*
 * Registered with the Xamarin.Forms dependency service, it gives shared code this device's Android
 * ID and an IP address found by resolving the device's own host name.
 */
using AppPos.Service;
using Android.App;
using Android.Net;
using Android.Net.Wifi;
using Android.Provider;
using System.Net;
[assembly: Xamarin.Forms.Dependency(typeof(AppPos.Droid.IPAddressManager))]

namespace AppPos.Droid
{
    class IPAddressManager : IIPAddressManager
    {
        public string GetDeviceID()
        {
            // Reads the Android ID from secure settings through the application-wide content
            // resolver.
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        public string GetIPAddress()
        {
            IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
            // Only the first resolved address is returned as text, whichever family it belongs to.
            if (addresses != null && addresses[0] != null)
            {
                return addresses[0].ToString();
            }
            else return null;
        }

        public void PhoneDialer(string Number)
        {
        }

    }
}
