/*
 * An Entry subclass that adds no members, giving only a distinct type.
 */
using Xamarin.Forms;

namespace AppPos.Service
{
    public class BorderlessEntry : Entry
    {
    }
}
