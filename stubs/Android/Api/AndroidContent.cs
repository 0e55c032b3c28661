// Stand-in for Android.Content and Android.Content.PM (Mono.Android): Context with its
// ContentResolver, and the ConfigChanges the [Activity] attribute uses.
using System;

namespace Android.Content
{
    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    /// <summary>Only passed to Settings.Secure.GetString here.</summary>
    public sealed class ContentResolver
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }
}
