// Stand-in for Android.Runtime (Mono.Android): ResourceIdManager, called by the generated
// Resource class; there are no resource ids to update here.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
