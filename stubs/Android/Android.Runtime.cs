// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager: the Resource designers call it; ids here are fixed.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
