// Stand-in for Xamarin.Forms.Forms of the Xamarin.Forms Android platform: Init(activity, bundle)
// makes Forms core usable (Device.PlatformServices, Device.Info, the system styles and the
// Application.Properties store in DependencyService, the alert answerer),
// and the obsolete Forms.Context (the activity given to Init).
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly object Gate = new object();
        private static AndroidPlatformServices services;

        public static bool IsInitialized { get; private set; }

        /// <summary>The activity passed to the last Init (obsolete in Forms, kept for Android heads that read it).</summary>
        [System.Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            lock (Gate)
            {
                if (services == null)
                {
                    services = new AndroidPlatformServices();
                    Device.PlatformServices = services;
                    Device.Info = new AndroidDeviceInfo();
                    Device.SetIdiom(TargetIdiom.Phone);
                    DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                    DependencyService.Register<IDeserializer, PropertiesDeserializer>();
                    AndroidHost.SubscribeDialogs();
                }
                // DependencyService scans these for [assembly: Dependency(...)]: the activity's
                // assembly (the head) and what it references (the shared Forms code).
                services.AddAssembly(activity?.GetType().Assembly);
#pragma warning disable CS0618
                Context = activity;
#pragma warning restore CS0618
                IsInitialized = true;
            }
        }
    }
}
