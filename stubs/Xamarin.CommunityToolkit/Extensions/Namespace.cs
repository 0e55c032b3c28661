// Stand-in for the Xamarin.CommunityToolkit.Extensions namespace. AppPos imports it but calls
// none of its members, so it holds no public type; this one only makes the namespace exist.
namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class Namespace
    {
    }
}
