// Stand-in for Xamarin.Essentials' Platform: the Android head's start-up and permission-result
// calls. There is no Android here, so both do nothing.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(object activity, object bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }
}
