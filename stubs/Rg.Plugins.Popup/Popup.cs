// Stand-in for Rg.Plugins.Popup's platform start-up call (Popup.Init in the Android head).
// There is no platform here, so it does nothing.
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>Accepts what the head passes (activity, bundle, or nothing) and ignores it.</summary>
        public static void Init(params object[] platformArgs)
        {
        }
    }
}
