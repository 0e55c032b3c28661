// Stand-in for Xamarin.Essentials' SecureStorage: on the device the values are encrypted with a
// key held by the Android KeyStore; here they are kept apart from the preferences, in
// <app data folder>/securestorage.json (the same folder as Preferences).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private const string File = "securestorage.json";

        /// <summary>The stored value, or null when the key was never set.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(Preferences.Read<string>(key, null, File));

        public static Task SetAsync(string key, string value)
        {
            Preferences.Write(key, value, File);
            return Task.CompletedTask;
        }
    }
}
