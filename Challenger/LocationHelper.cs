/*
 * Tracks device location through the Geolocator plugin and provides static helpers for geography
 * and formatting that the training code uses. An instance wraps the shared locator and sets the
 * accuracy, update interval and distance that StartListening passes on. StopListening undoes both
 * the listening and the event subscription. The static methods convert speeds, measure
 * great-circle distances between coordinates, estimate distance from speed and time, and total a
 * training's distance from stored points. They also format pace text, look up a city name through
 * the Google geocoding XML service, and compute midpoints, with GetTotalDistance reading stored
 * points through DatabaseHelper.
 */
using Plugin.Geolocator.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Challenger.Resources;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Plugin.Geolocator;
using System.Xml.Linq;
using System.Net.Http;

namespace Challenger
{
    public class LocationHelper
    {
        /// <summary>
        /// Shared locator taken from CrossGeolocator.Current; GetLocator hands this same object to
        /// callers such as the sync code.
        /// </summary>
        IGeolocator _Locator;
        /// <summary>
        /// In milliseconds; passed as the minimum time between position updates.
        /// </summary>
        public int Timeout;
        /// <summary>
        /// Minimum movement, in meters, between position updates.
        /// </summary>
        public double MinDistance;

        public LocationHelper()
        {
            _Locator = Plugin.Geolocator.CrossGeolocator.Current;
            // DesiredAccuracy is in meters, so this asks for about one-meter accuracy.
            _Locator.DesiredAccuracy = 1;
            Timeout = 1000;
            MinDistance = 1;
        }

        public IGeolocator GetLocator()
        {
            return _Locator;
        }

        public async Task StartListening()
        {
            // Arguments are the minimum time, the minimum distance, no heading and default
            // listener settings.
            await _Locator.StartListeningAsync(
              TimeSpan.FromMilliseconds(Timeout),
              MinDistance,
              false,
              null
                     );

            // The handler is attached only after listening has started and StopListening detaches
            // it, so each start must be paired with a stop to avoid a duplicate subscription.
            CrossGeolocator.Current.PositionChanged += Current_PositionChanged;
        }

        public async Task StopListening()
        {
            await _Locator.StopListeningAsync();
            CrossGeolocator.Current.PositionChanged -= Current_PositionChanged;
        }

        private void Current_PositionChanged(object sender, PositionEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var position = e.Position;
            });
        }

        /// <summary>
        /// Converts meters per second to kilometers per hour; for example, 10 m/s gives 36 km/h.
        /// </summary>
        public static float ConvertSpeedToKmh(float speed)
        {
            try
            {
                //m/s -> km/h = (m/s * 3600) / 1000 = (m/s * 3,6)
                return speed * 3.6f;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in 'LocationHelper.ConvertSpeedToKmh()':{ex.Message}");
            }
        }

        /// <summary>
        /// Computes the great-circle distance in kilometers by the spherical law of cosines,
        /// converting degrees to radians with a rounded pi. Example: (0, 0) to (1, 0) gives cos d =
        /// cos 1°, so d is about 0.01745 rad times 6371, roughly 111.2 km. Argument order does not
        /// matter because the longitude delta is taken as absolute.
        /// </summary>
        public static double LatLonToKm(double latA, double lonA, double latB, double lonB)
        {
            try
            {
                double latAValue = (3.1415927 * latA) / 180;
                double latBValue = (3.1415927 * latB) / 180;
                double lonAValue = (3.1415927 * lonA) / 180;
                double lonBValue = (3.1415927 * lonB) / 180;

                //Radius of the earth in Km
                double R = 6371;

                //Delta retrive
                double dLon = Math.Abs(lonAValue - lonBValue);

                double d = Math.Acos(Math.Sin(latBValue) * Math.Sin(latAValue) +
                    Math.Cos(latBValue) * Math.Cos(latAValue) * Math.Cos(dLon)) * R; //Distance retrive in Km

                // For identical or nearly identical points, rounding can push the Acos argument
                // slightly above 1, which yields NaN; that case is reported as zero distance.
                if (double.IsNaN(d))
                {
                    d = 0;
                }

                return d;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in 'LocationHelper.LatLonToKm()':{ex.Message}");
            }
        }

        /// <summary>
        /// Distance is speed times time, with the duration in seconds turned into hours: 36 km/h
        /// for 1800 s gives 0.5 h and 18 km. A zero duration returns 0 directly. A null argument
        /// makes the nullable cast throw, which surfaces as the wrapped Exception.
        /// </summary>
        internal static double GetDistance(double? avgSpeed, double? duration)
        {
            double dist = 0;
            try
            {
                if (duration == 0)
                {
                    dist = 0;
                }
                else
                {
                    double hour = (double)(duration / 60 / 60);
                    dist = (double)(avgSpeed * hour);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in 'LocationHelper.GetDistance()':{ex.Message}");
            }
            return dist;
        }

        /// <summary>
        /// Prefers the ProgressiveDistance stored on the training's last saved point. Without one,
        /// it sums the distances between consecutive stored points when speed or duration is
        /// missing, and otherwise estimates the distance from speed and duration through
        /// GetDistance.
        /// </summary>
        public static double GetTotalDistance(long trainingId, double? avgSpeed = null, double? duration = null)
        {
            try
            {
                var realPoint = DatabaseHelper.GetLastSavedPoint(trainingId);
                if (realPoint != null)
                {
                    return realPoint.ProgressiveDistance;
                }
                else
                {
                    double totalDistance = 0;
                    if (avgSpeed == null || duration == null)
                    {
                        var points = DatabaseHelper.GetPointsForTraining(trainingId);
                        // Starts at 1 so each point is paired with its predecessor; with zero or
                        // one stored point the total stays 0.
                        for (int i = 1; i < points.Count; i++)
                        {
                            totalDistance = totalDistance + Math.Abs(LatLonToKm(points[i - 1].Latitude, points[i - 1].Longitude, points[i].Latitude, points[i].Longitude));
                        }
                    }
                    else
                    {
                        totalDistance = GetDistance(avgSpeed, duration);
                    }

                    return totalDistance;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in 'LocationHelper.GetTotalDistance()':{ex.Message}");
            }
        }

        /// <summary>
        /// Turns a "minutes:seconds" pace string into localized text, so "5:30" becomes "5", the
        /// Minutes word, "30" and the Seconds word from AppResources. The result is a string
        /// despite the object return type.
        /// </summary>
        internal static object GetAvgPaceText(string avgPace)
        {
            try
            {
                var avgPaceText = string.Empty;
                if (string.IsNullOrEmpty(avgPace) || avgPace.IndexOf(":", StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    return avgPaceText;
                }

                // RemoveEmptyEntries means ":30" yields a single part, so the method returns empty
                // text.
                var parts = avgPace.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                {
                    return avgPaceText;
                }

                int minutes = 0;
                int seconds = 0;

                // An unparseable part leaves its value at 0, so it is treated like zero.
                int.TryParse(parts[0], out minutes);
                int.TryParse(parts[1], out seconds);

                if (minutes > 0)
                {
                    avgPaceText = $"{minutes.ToString()} {AppResources.Minutes}";
                }
                if (seconds > 0)
                {
                    // When minutes is 0 this builds on an empty string, so "0:45" produces text
                    // with a leading space.
                    avgPaceText = $"{avgPaceText} {seconds.ToString()} {AppResources.Seconds}";
                }

                // "0:00" gets no text from the branches above and is shown as zero seconds.
                if (string.IsNullOrEmpty(avgPaceText) && seconds == 0 && minutes == 0)
                {
                    avgPaceText = $"0 {AppResources.Seconds}";
                }

                return avgPaceText;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error in 'LocationHelper.GetAvgPaceText()':{ex.Message}");
            }
        }


        /// <summary>
        /// A negative accuracy is read as GPS off and anything else as on.
        /// </summary>
        internal static string ShowGPSOnOff(double accuracy, IGeolocator locator)
        {
            var result = "";
            if (accuracy < 0)
            {
                result = "off";
            }
            else
            {
                result = "on";
            }
            return result;
        }

        /// <summary>
        /// Reverse-geocodes a coordinate to a city name with the Google geocoding XML API, blocking
        /// until the HTTP result arrives. A non-OK status or a missing locality gives an empty
        /// string. Any exception, including one caused by a missing element, is logged and also
        /// returns an empty string.
        /// </summary>
        internal static string GetCityFromLatLon(double lat, double lng)
        {
            try
            {
                var googleMapUrl = "https://maps.googleapis.com/maps/api/geocode/xml?latlng={0},{1}&sensor=false&key=YOUR_GOOGLE_MAPS_API_KEY";
                string address = string.Empty;
                // The coordinates are formatted with the invariant culture, so the query always
                // has decimal points.
                string url = string.Format(System.Globalization.CultureInfo.InvariantCulture, googleMapUrl, lat, lng);

                using (HttpClient client = new HttpClient())
                {

                    var result = client.GetStringAsync(url).Result;

                    var resultUlr = client.GetStringAsync(url).ToString();


                    XElement xmlResult = XElement.Parse(result);
                    if (xmlResult.Descendants().Where(x => x.Name == "status").FirstOrDefault().Value.ToLower() == "ok")
                    {
                        // XML result OK
                        foreach (XElement xEle in xmlResult.Descendants().Where(x => x.Name == "address_component"))
                        {
                            // Only the first type element of each address component is compared,
                            // and the first component whose type is locality supplies the name.
                            if (xEle.Descendants().Where(x => x.Name == "type").FirstOrDefault().Value.Trim().ToLower() == "locality")
                            {
                                address = xEle.Descendants().Where(x => x.Name == "long_name").FirstOrDefault().Value;
                                break;
                            }
                        }
                    }
                }
                return address;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'LocationHelper.GetCityFromLatLon()':{ex.Message}");
                return string.Empty;
            }
            
        }

        private static double DegreesToRadians(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        /// <summary>
        /// Finds the midpoint along the great circle between two map positions, using the
        /// Geolocator Position only to hold the result temporarily. Example: (0, 0) and (0, 90)
        /// give dLong = π/2, bX = 0 and bY = 1, so the latitude is atan2(0, √2) = 0 and the
        /// longitude is 0 + 45 = 45.
        /// </summary>
        public static Xamarin.Forms.GoogleMaps.Position MidPoint(Xamarin.Forms.GoogleMaps.Position posA, Xamarin.Forms.GoogleMaps.Position posB)
        {
            Plugin.Geolocator.Abstractions.Position posC = new Plugin.Geolocator.Abstractions.Position();
            var dLong = DegreesToRadians(posB.Longitude - posA.Longitude);

            var bX = Math.Cos(DegreesToRadians(posB.Latitude)) * Math.Cos(dLong);
            var bY = Math.Cos(DegreesToRadians(posB.Latitude)) * Math.Sin(dLong);

            posC.Latitude = RadiansToDegrees(Math.Atan2(Math.Sin(DegreesToRadians(posA.Latitude)) + Math.Sin(DegreesToRadians(posB.Latitude)), Math.Sqrt((Math.Cos(DegreesToRadians(posA.Latitude)) + bX) * (Math.Cos(DegreesToRadians(posA.Latitude)) + bX) + bY * bY)));

            posC.Longitude = posA.Longitude + RadiansToDegrees(Math.Atan2(bY, Math.Cos(DegreesToRadians(posA.Latitude)) + bX));
            return new Xamarin.Forms.GoogleMaps.Position(posC.Latitude, posC.Longitude);
        }


        private static double RadiansToDegrees(double radians)
        {
            return radians * (180.0 / Math.PI);
        }

        #region UI
        /// <summary>
        /// Decides whether a position update adds distance: the speed in m/s becomes km/h, and the
        /// distance covered in one second at that speed is added. The result is true only above 2
        /// km/h and when the increase survives rounding to 4 decimals; 1 m/s gives 3.6 km/h and
        /// 0.001 km, so it is true. Any parse error yields false.
        /// </summary>
        internal static bool DistanceIsChanged(Plugin.Geolocator.Abstractions.Position position, double prevDistance)
        {
            try
            {
                var speed = ConvertSpeedToKmh(float.Parse(position.Speed.ToString()));
                var distance = prevDistance + GetDistance(speed, 1);

                if ((speed > 2) && (Math.Round(distance, 4) > Math.Round(prevDistance, 4)))
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
