// Stand-in for Android.App (Mono.Android): Activity with its lifecycle callbacks, the static
// Application.Context, and the [Activity] attribute. The host (AndroidHost) calls the lifecycle
// callbacks in Android's order; nothing is shown.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnRestart() { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnStop() { }

        protected virtual void OnDestroy() { }

        /// <summary>Marks the activity as finishing; the host then pauses, stops and destroys it.</summary>
        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Xamarin.Forms.Platform.Android.AndroidHost.Finishing(this);
        }

        // Called by the host, as Android's activity thread calls the callbacks.
        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy()
        {
            OnDestroy();
            IsDestroyed = true;
        }
    }

    public class Application : Context
    {
        /// <summary>The application context (one per process).</summary>
        public static Context Context { get; } = new Application();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }
}
