// Stand-in for the GeoidHeightsDotNet package (EGM96 geoid undulation). No served package computes
// it, so the undulation is 0 everywhere: altitudes stay as the GPS reports them.
namespace GeoidHeightsDotNet
{
    public static class GeoidHeights
    {
        public static double undulation(double lat, double lon)
        {
            return 0;
        }
    }
}
