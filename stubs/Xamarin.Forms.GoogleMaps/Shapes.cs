// Stand-in for the Xamarin.Forms.GoogleMaps package: the circle and polyline drawn on a map.
// They only hold what the app sets; no renderer draws them here.
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    public class Circle
    {
        public Position Center { get; set; }

        public Distance Radius { get; set; }

        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }

        public Color FillColor { get; set; }
    }

    public class Polyline
    {
        public IList<Position> Positions { get; } = new List<Position>();

        public float StrokeWidth { get; set; }
    }
}
