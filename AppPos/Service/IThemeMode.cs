/*
 * Platform service that sets the theme mode from a flag and sets the status bar colour.
 */
namespace AppPos.Service
{
    public interface IThemeMode
    {
        void SetThemeMode(bool value);
        void SetStatusBarColor(Xamarin.Forms.Color color);
    }
}
