// Stand-in for the services the Xamarin.Forms Android platform gives Forms core: Device's
// IPlatformServices (RuntimePlatform "Android", the UI thread, timers, ticker, named sizes,
// assemblies scanned for [assembly: Dependency]), the system styles (ISystemResourcesProvider),
// Application.Properties storage (IDeserializer, JSON under the app data folder), isolated
// storage and the DeviceInfo of a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Gives Forms core its platform hooks in an ordinary process: invokes, timers and the ticker
    /// all go through the UiThread queue, Application.Properties and isolated storage are files
    /// under AndroidHost.DataFolder, and the screen is one fixed phone, so nothing follows a real
    /// display or system setting.
    /// </summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly List<Assembly> extra = new List<Assembly>();

        public string RuntimePlatform => Device.Android;

        public bool IsInvokeRequired => !UiThread.Instance.IsCurrent;

        /// <summary>
        /// Always Light here, whereas Forms on Android reports the system's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>Adds an assembly and the non-framework assemblies it references to GetAssemblies.</summary>
        public void AddAssembly(Assembly assembly)
        {
            lock (extra)
            {
                if (assembly == null || extra.Contains(assembly))
                    return;
                extra.Add(assembly);
            }
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (name.Name.StartsWith("System", StringComparison.Ordinal) || name.Name.StartsWith("Microsoft", StringComparison.Ordinal)
                    || name.Name == "netstandard" || name.Name == "mscorlib")
                    continue;
                try { AddAssembly(Assembly.Load(name)); }
                catch (Exception) { }
            }
        }

        public Assembly[] GetAssemblies()
        {
            var all = AppDomain.CurrentDomain.GetAssemblies().ToList();
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
                all.Add(entry);
            lock (extra)
                all.AddRange(extra);
            return all.Where(a => !a.IsDynamic).Distinct().ToArray();
        }

        public void BeginInvokeOnMainThread(Action action) => UiThread.Instance.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => UiThread.Instance.StartTimer(interval, callback);

        public Ticker CreateTicker() => new UiTicker();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 14;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Nothing is measured: every native view is a 40 x 40 box, within the constraints.
            var size = new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint));
            return new SizeRequest(size, size);
        }

        /// <summary>
        /// Only logs the address; Forms on Android starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => AndroidHost.WriteLog("OpenUri: " + uri);

        public void QuitApplication() => AndroidHost.Quit();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new FolderStorage(Path.Combine(AndroidHost.DataFolder, "isolated"));
    }

    /// <summary>The animation clock: about 60 signals a second, sent on the UI thread.</summary>
    internal sealed class UiTicker : Ticker
    {
        private Timer timer;
        private int pending;

        /// <summary>
        /// A 16 ms threading timer stands in for Android's frame callbacks; pending keeps at most
        /// one signal queued, so a busy UI thread drops ticks instead of piling them up.
        /// </summary>
        protected override void EnableTimer()
        {
            timer ??= new Timer(_ =>
            {
                if (Interlocked.Exchange(ref pending, 1) == 1)
                    return;
                UiThread.Instance.Post(() =>
                {
                    Volatile.Write(ref pending, 0);
                    if (timer != null)
                        SendSignals();
                });
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The styles Device.Styles names, as Forms' platforms give them.</summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(14);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        private static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    /// <summary>Application.Properties, kept in properties.json in the app data folder.</summary>
    internal sealed class PropertiesDeserializer : IDeserializer
    {
        private static string FilePath => Path.Combine(AndroidHost.DataFolder, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            try
            {
                if (File.Exists(FilePath))
                {
                    var read = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath));
                    foreach (var pair in read)
                        result[pair.Key] = ToValue(pair.Value);
                }
            }
            catch (Exception e)
            {
                AndroidHost.WriteLog("Application.Properties could not be read: " + e.Message);
            }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(AndroidHost.DataFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(properties));
            return Task.CompletedTask;
        }

        private static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Null: return null;
                case JsonValueKind.Number:
                    // Whole numbers come back as long, others as double, so a saved int or float
                    // is read back with another type, unlike Forms' own store, which gives back
                    // the saved types.
                    return element.TryGetInt64(out var whole) ? whole : (object)element.GetDouble();
                default: return element.GetRawText();
            }
        }
    }

    /// <summary>A 1080 x 2340 phone at 2.75 pixels per unit, held upright.</summary>
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// Fixed values instead of the display's metrics: 1080 / 2.75 ≈ 392.7 by 2340 / 2.75 ≈
        /// 850.9 units on any machine, and the orientation stays Portrait.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);

        public override double ScalingFactor => 2.75;
    }

    /// <summary>Isolated storage as a folder.</summary>
    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        private readonly string root;

        public FolderStorage(string root)
        {
            this.root = root;
        }

        private string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
