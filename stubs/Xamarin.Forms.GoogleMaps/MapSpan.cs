// Stand-in for the Xamarin.Forms.GoogleMaps package: a map region, a centre and a radius.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    public class MapSpan
    {
        const double EarthRadiusMeters = 6371000;

        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }

        /// <summary>
        /// The region around the positions' bounding box: its centre, and the distance from the
        /// centre to a corner as the radius.
        /// </summary>
        public static MapSpan FromPositions(IEnumerable<Position> positions)
        {
            double minLat = double.MaxValue, maxLat = double.MinValue;
            double minLon = double.MaxValue, maxLon = double.MinValue;
            foreach (var p in positions)
            {
                minLat = Math.Min(minLat, p.Latitude);
                maxLat = Math.Max(maxLat, p.Latitude);
                minLon = Math.Min(minLon, p.Longitude);
                maxLon = Math.Max(maxLon, p.Longitude);
            }
            var center = new Position((minLat + maxLat) / 2, (minLon + maxLon) / 2);
            var radius = Distance.FromMeters(MetersBetween(center, new Position(maxLat, maxLon)));
            return new MapSpan(center, radius);
        }

        // Great-circle distance (haversine).
        static double MetersBetween(Position a, Position b)
        {
            double dLat = (b.Latitude - a.Latitude) * Math.PI / 180;
            double dLon = (b.Longitude - a.Longitude) * Math.PI / 180;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(a.Latitude * Math.PI / 180) * Math.Cos(b.Latitude * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusMeters * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
