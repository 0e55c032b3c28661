/*
 * The Android launcher activity. Because the activity declares the listed configuration changes
 * itself, rotation, resizing or a UI mode switch do not recreate it or run OnCreate again.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace AppPos.Droid
{
    /// <summary>
    /// The activity Android starts: initialises Xamarin.Essentials, the popups and Forms, then
    /// loads the shared App.
    /// </summary>
    [Activity(Label = "AppPos", Theme = "@style/MainTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode
            | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The base call must come first, because Android requires it before the activity is
            // otherwise set up.
            base.OnCreate(savedInstanceState);

            // All three Init calls run before LoadApplication, so App and its pages can use
            // Essentials, popups and Forms.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
