// Stand-in for Android.Views.Window (Mono.Android): an activity's window; it keeps the
// status-bar colour it is given (StatusBarColor) so a test can read it.
using Android.Graphics;

namespace Android.Views
{
    public sealed class Window
    {
        public Color StatusBarColor { get; private set; }

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }
    }
}
