// Stand-in for Xamarin.CommunityToolkit's TabStripPlacement (where TabView draws its tab strip).
namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum TabStripPlacement
    {
        Top,
        Bottom
    }
}
