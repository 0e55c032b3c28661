using AppPos.Service;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(AppPos.Droid.ThemeMode))]
namespace AppPos.Droid
{
    /// <summary>
    /// Colours the status bar of the activity's window: SetThemeMode(true) for the dark theme,
    /// false for the light one; SetStatusBarColor for a given colour.
    /// </summary>
    public class ThemeMode : IThemeMode
    {
        public void SetThemeMode(bool value)
        {
            SetStatusBarColor(Color.FromHex(value ? "#170808" : "#8E0E00"));
        }

        public void SetStatusBarColor(Color color)
        {
            // The activity Forms was initialised with (Forms.Context is obsolete but is that activity).
#pragma warning disable CS0618
            var activity = Forms.Context as Android.App.Activity;
#pragma warning restore CS0618
            activity?.Window.SetStatusBarColor(color.ToAndroid());
        }
    }
}
