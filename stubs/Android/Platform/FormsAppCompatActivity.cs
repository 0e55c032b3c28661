// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts a
// Forms Application. LoadApplication makes it the current application and follows its pages
// (PageLifecycle); the activity callbacks drive the application: first OnStart -> SendStart,
// OnStop -> SendSleep, OnResume after a stop -> SendResume. Also ColorExtensions.ToAndroid.
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private bool started;
        private bool sleeping;

        internal Application Application { get; private set; }

        internal PageLifecycle Lifecycle { get; private set; }

        /// <summary>
        /// Only calls the base here, unlike Xamarin.Forms, whose OnCreate also builds the layout
        /// that holds the page renderers and sets it as the activity's content view.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            Lifecycle?.Detach();
            Application.SetCurrentApplication(application);
            Application = application;
            Lifecycle = new PageLifecycle(application);
            AndroidHost.SetCurrent(this);
            Lifecycle.Update();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (Application != null && !started)
            {
                started = true;
                Application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (Application != null && sleeping)
            {
                sleeping = false;
                Application.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (Application != null && started && !sleeping)
            {
                sleeping = true;
                Application.SendSleep();
            }
        }

        protected override void OnDestroy()
        {
            Lifecycle?.Detach();
            base.OnDestroy();
        }
    }

    public static class ColorExtensions
    {
        /// <summary>A Forms colour as an Android colour.</summary>
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            color.IsDefault ? new global::Android.Graphics.Color(0, 0, 0) : new global::Android.Graphics.Color(
                (int)(color.R * 255 + 0.5), (int)(color.G * 255 + 0.5), (int)(color.B * 255 + 0.5), (int)(color.A * 255 + 0.5));
    }
}
