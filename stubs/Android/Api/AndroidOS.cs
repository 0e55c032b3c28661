// Stand-in for Android.OS.Bundle (Mono.Android): the saved instance state; the host always
// starts an activity with none (null), as Android does on a first start.
namespace Android.OS
{
    public sealed class Bundle
    {
    }
}
