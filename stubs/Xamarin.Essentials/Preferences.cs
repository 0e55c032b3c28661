// Stand-in for Xamarin.Essentials' Preferences: the values the app keeps between launches.
// Kept as one JSON object in <app data folder>/preferences.json, the app data folder being
// $APPPOS_DATA when set, else LocalApplicationData/AppPos (read at each call). Every call reads
// or writes the file at call time. Only string and bool values are used by the app.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unlike the device, where each app has its own store, every process pointed at the same app
    /// data folder reads and writes the same file; the lock orders calls only within one process.
    /// </summary>
    public static class Preferences
    {
        private static readonly object gate = new object();

        public static bool ContainsKey(string key)
        {
            lock (gate)
            {
                return Load().ContainsKey(key);
            }
        }

        public static void Remove(string key)
        {
            lock (gate)
            {
                var values = Load();
                if (values.Remove(key))
                {
                    Save(values);
                }
            }
        }

        public static void Clear()
        {
            lock (gate)
            {
                Save(new JObject());
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);

        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value);

        internal static T Read<T>(string key, T defaultValue, string file = "preferences.json")
        {
            lock (gate)
            {
                var token = Load(file)[key];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return defaultValue;
                }
                try
                {
                    return token.ToObject<T>();
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        // A null value removes the key, as on the device.
        internal static void Write<T>(string key, T value, string file = "preferences.json")
        {
            lock (gate)
            {
                var values = Load(file);
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = JToken.FromObject(value);
                }
                Save(values, file);
            }
        }

        private static string FilePath(string file)
        {
            var folder = Environment.GetEnvironmentVariable("APPPOS_DATA");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AppPos");
            }
            return Path.Combine(folder, file);
        }

        private static JObject Load(string file = "preferences.json")
        {
            var path = FilePath(file);
            if (!File.Exists(path))
            {
                return new JObject();
            }
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        private static void Save(JObject values, string file = "preferences.json")
        {
            var path = FilePath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, values.ToString(Formatting.Indented));
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temp, path);
        }
    }
}
