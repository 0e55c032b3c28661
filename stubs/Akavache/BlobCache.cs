// Stand-in for Akavache's BlobCache (the static entry point of the Akavache library).
// Only what AppPos calls: ApplicationName, LocalMachine and Secure.
namespace Akavache
{
    public static class BlobCache
    {
        /// <summary>Kept for the app's start code; the files do not depend on it.</summary>
        public static string ApplicationName { get; set; }

        /// <summary>The on-disk cache under the app data folder (see FileBlobCache).</summary>
        public static IBlobCache LocalMachine { get; } = new FileBlobCache();

        /// <summary>
        /// The cache for secrets: Akavache encrypts it on the device; here its files are kept
        /// apart, under the app data folder's SecretCache.
        /// </summary>
        public static IBlobCache Secure { get; } = new FileBlobCache("SecretCache");
    }
}
