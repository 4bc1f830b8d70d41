/*
 * Google Maps control that holds route positions, starting as an empty list, never null.
 */
using Xamarin.Forms.GoogleMaps;
using System.Collections.Generic;


namespace Challenger
{
	public class CustomMap : Map
	{
		public List<Position> RouteCoordinates { get; set; }

		public CustomMap()
		{
			RouteCoordinates = new List<Position>();
		}
	}
}
