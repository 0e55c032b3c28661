// Stand-in for Android.Provider.Settings.Secure (Mono.Android): GetString(resolver, AndroidId)
// returns a stable device id (16 hex digits derived from the machine name); other names give null.
using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                    return null;
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes("AppPos:" + Environment.MachineName));
                return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
        }
    }
}
