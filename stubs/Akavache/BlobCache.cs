// Stand-in for Akavache's BlobCache (the static entry point of the Akavache library).
// Only what AppPos calls: ApplicationName and LocalMachine.
namespace Akavache
{
    public static class BlobCache
    {
        /// <summary>Kept for the app's start code; the files do not depend on it.</summary>
        public static string ApplicationName { get; set; }

        /// <summary>The on-disk cache under the app data folder (see FileBlobCache).</summary>
        public static IBlobCache LocalMachine { get; } = new FileBlobCache();
    }
}
