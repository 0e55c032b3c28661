// Stand-in for Akavache's LocalMachine and Secure caches: one JSON file per key in
// <app data folder>/BlobCache (or SecretCache), where the app data folder is $APPPOS_DATA when
// set, else LocalApplicationData/AppPos (read at each call, so a test can switch it between runs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Text;
using Newtonsoft.Json;

namespace Akavache
{
    public sealed class FileBlobCache : IBlobCache
    {
        private static readonly object gate = new object();
        private readonly string folder;

        /// <summary>
        /// BlobCache.Secure is also a FileBlobCache, so its values are stored here as plain JSON
        /// files, unlike Akavache, which encrypts that cache.
        /// </summary>
        public FileBlobCache(string folder = "BlobCache")
        {
            this.folder = folder;
        }

        // Local DateTimes keep their offset in the JSON and come back as local times; strings
        // that look like dates stay strings unless the target type is a date.
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            DateParseHandling = DateParseHandling.None
        };

        public CacheObservable<T> GetObject<T>(string key)
        {
            try
            {
                string json;
                lock (gate)
                {
                    var path = FileFor(key);
                    if (!File.Exists(path))
                    {
                        throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                    }
                    var entry = JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path), settings);
                    if (entry.ExpiresAt.HasValue && entry.ExpiresAt.Value <= DateTimeOffset.Now)
                    {
                        File.Delete(path);
                        throw new KeyNotFoundException($"The given key '{key}' has expired.");
                    }
                    json = entry.Json;
                }
                return new CacheObservable<T>(JsonConvert.DeserializeObject<T>(json, settings), null);
            }
            catch (Exception ex)
            {
                return new CacheObservable<T>(default(T), ex);
            }
        }

        public CacheObservable<Unit> InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            try
            {
                var entry = new Entry { ExpiresAt = absoluteExpiration, Json = JsonConvert.SerializeObject(value, settings) };
                var text = JsonConvert.SerializeObject(entry, settings);
                lock (gate)
                {
                    var path = FileFor(key);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var temp = path + ".tmp";
                    File.WriteAllText(temp, text);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    File.Move(temp, path);
                }
                return new CacheObservable<Unit>(Unit.Default, null);
            }
            catch (Exception ex)
            {
                return new CacheObservable<Unit>(Unit.Default, ex);
            }
        }

        public CacheObservable<Unit> InsertObject<T>(string key, T value, TimeSpan expiration)
        {
            return InsertObject(key, value, (DateTimeOffset?)DateTimeOffset.Now.Add(expiration));
        }

        /// <summary>$APPPOS_DATA when set, else LocalApplicationData/AppPos.</summary>
        public static string DataFolder()
        {
            // The folder ignores BlobCache.ApplicationName, unlike Akavache, where that name
            // decides where the caches are kept.
            var folder = Environment.GetEnvironmentVariable("APPPOS_DATA");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AppPos");
            }
            return folder;
        }

        // Keys become file names: letters, digits, '-', '_' and '.' are kept, anything else is %XX.
        private string FileFor(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            var name = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(key))
            {
                var c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || (c == '.' && name.Length > 0))
                {
                    name.Append(c);
                }
                else
                {
                    name.Append('%').Append(b.ToString("X2"));
                }
            }
            return Path.Combine(DataFolder(), folder, name + ".json");
        }

        private sealed class Entry
        {
            public DateTimeOffset? ExpiresAt { get; set; }
            public string Json { get; set; }
        }
    }
}
