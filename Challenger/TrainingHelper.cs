/*
 * Computes training statistics from lists of TrainingPoint records, either loaded through
 * DatabaseHelper by training id or passed in by the caller. These include average speed, pace and
 * power, the shared distance and time of a training and its challenger, elapsed time to a
 * distance, altitude changes, gradients, smoothed slopes and estimated cycling power.
 * GenerateTrainingStat combines several of these and persists a TrainingStat, and ShareToSocial
 * builds shareable text from the same figures. The helpers keep no state. Error handling differs
 * by method: some log and return a neutral value such as 0, an empty string or null, while others
 * rethrow a new Exception whose message holds only the method name and the original message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Challenger.Interface;
using Challenger.Resources;
using Plugin.Share;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Challenger
{
	/// <summary>
	/// Holds static helpers only. Methods that take a training id reload its points from
	/// DatabaseHelper on every call.
	/// </summary>
	public class TrainingHelper
	{
		/// <summary>
		/// Sums the absolute speed of each loaded point and divides by the number of points summed,
		/// rounded to one decimal. A positive distance stops after the first point whose
		/// ProgressiveDistance reaches it. Example: speeds 10, -12 and 14 with distance 0 give 36 /
		/// 3 = "12". The text is formatted with the current culture, and callers read it back with
		/// Double.TryParse.
		/// </summary>
		internal static string GetAvgSpeed(long trainingId, double distance = 0)
		{
			try
			{
				string speed = string.Empty;
				var points = DatabaseHelper.GetPointsForTraining(trainingId);
				double avgSpeed = 0;
				int cpt = 0;
				foreach (var pt in points)
				{
					// Math.Abs counts a negative speed by its size, so -12 adds 12.
					avgSpeed = avgSpeed + Math.Abs(pt.Speed);
					cpt++;
					// The check runs after the point is added, so the point that crosses the
					// distance is part of the average.
					if (distance > 0)
						if (pt.ProgressiveDistance >= distance)
							break;
				}

				// Skips the division when nothing was summed. This means no points, or only zero
				// speeds, give an empty string rather than "0".
				if (avgSpeed > 0)
                    speed = (Math.Round((avgSpeed / cpt), 1)).ToString();

				return speed;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetAvgSpeed()':{0}", ex.Message));
				return string.Empty;
			}
		}

		/// <summary>
		/// Same averaging as the id-based overload, but over a list the caller supplies and rounded
		/// to two decimals. A null list throws in the foreach, and the catch turns that into an
		/// empty string.
		/// </summary>
		internal static string GetAvgSpeed(List<TrainingPoint> savedPoints, double distance = 0)
		{
			try
			{
				string speed = string.Empty;
				var points = savedPoints;
				double avgSpeed = 0;
				int cpt = 0;
				foreach (var pt in points)
				{
					avgSpeed = avgSpeed + Math.Abs(pt.Speed);
					cpt++;
					if (distance > 0)
						if (pt.ProgressiveDistance >= distance)
							break;
				}

				if (avgSpeed > 0)
					speed = (Math.Round((avgSpeed / cpt), 2)).ToString();

				return speed;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetAvgSpeed()':{0}", ex.Message));
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns two durations in seconds, the caller's first and the challenger's second. Each
		/// is the common distance divided by that training's average speed, converted from hours by
		/// 3600. Example: common distance 10 at an average of 20 gives 0.5 h, which is 1800 s.
		/// </summary>
		internal static List<double> GetTrainingTimes(Training myTr, Training chgTr)
		{
			try
			{
				double commonDistance = GetCommonDistance(myTr, chgTr);

				double myAvgSpeed = 0;
				double chgAvgSpeed = 0;
				// An empty or unparsable average leaves the speed at 0. Double division by 0 does
				// not throw; it yields Infinity, or NaN when the distance is also 0.
				Double.TryParse(GetAvgSpeed(myTr.Id,0d), out myAvgSpeed);
				// With no challenger, chgAvgSpeed stays 0, so the second entry follows the
				// division-by-zero rule above.
				if (chgTr != null)
				    Double.TryParse(GetAvgSpeed(chgTr.Id,0d), out chgAvgSpeed);

				double myTime = ((commonDistance / myAvgSpeed) * 60 * 60);
				double chgTime = ((commonDistance / chgAvgSpeed) * 60 * 60);

				List<double> times = new List<double>();
				times.Add(myTime);
				times.Add(chgTime);

				return times;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'TrainingHelper.GetTrainingTimes()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Returns the shorter of the two total distances. LocationHelper computes each from the
		/// training id, the parsed average speed and the duration. On any exception the method logs
		/// and returns 0.
		/// </summary>
		public static double GetCommonDistance(Training myTr, Training chgTr)
		{
			try
			{
				double myAvgSpeed = 0;

				Double.TryParse(GetAvgSpeed(myTr.Id,0d), out myAvgSpeed);
				double commonDistanceC = 0;

				double myDist = LocationHelper.GetTotalDistance(myTr.Id, myAvgSpeed, myTr.Duration);
				// With no challenger, the caller's own total distance is returned unchanged.
				if (chgTr == null) return myDist; //Solo training progressivi

				double chgAvgSpeed = 0;
				Double.TryParse(GetAvgSpeed(chgTr.Id, 0d), out chgAvgSpeed);
				double chgDist = LocationHelper.GetTotalDistance(chgTr.Id, chgAvgSpeed, chgTr.Duration);

				// When the two distances are equal, myDist is taken, which has the same value.
				if (myDist <= chgDist)
				{
					commonDistanceC = myDist;
				}
				else
				{
					commonDistanceC = chgDist;
				}

				return commonDistanceC;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetCommonDistance()':{0}", ex.Message));
				return 0;
			}
		}

		/// <summary>
		/// A call with an int second argument binds to this overload rather than the one with the
		/// double default, because int is an exact match. It returns an unrounded signed average,
		/// with no Math.Abs. The loop starts at index 1, so the first point is never counted, and
		/// it stops at the first point strictly beyond distance. Example: ProgressiveDistance 0,
		/// 0.5, 1.0, 1.5 with speeds 0, 10, 20, 30 and distance 1 averages indices 1 and 2, which
		/// gives 15.
		/// </summary>
		internal static double GetAvgSpeed(long trainingId, int distance)
		{
			try
			{
				double avgSpeed = 0;
				var points = DatabaseHelper.GetPointsForTraining(trainingId, distance);
				var ptsCount = points.Count;
				int cpt = 0;
				for (int i = 1; i < ptsCount; i++)
				{
					TrainingPoint pt = points[i];
					if (pt.ProgressiveDistance > distance)
						break;
					avgSpeed = avgSpeed + pt.Speed;
					cpt++;
				}

				double speed = 0;
				// If no point qualifies, the result is 0 rather than a division by zero.
				if(cpt>0)
					speed = avgSpeed / cpt;

				return speed;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetAvgSpeed()':{0}", ex.Message));
				return 0;
			}
		}

		/// <summary>
		/// Reduces algebraically to 60 / avgSpeed, rounded to two decimals; for example, an average
		/// of 12 gives 5.0. The arithmetic is in doubles, so a zero distance or a zero speed yields
		/// NaN or Infinity instead of reaching the catch.
		/// </summary>
		internal static double GetAvgPace(long trainingId, int distance, double avgSpeed)
		{
			try
			{
				return Math.Round((((distance / avgSpeed) * 60) / distance), 2);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetAvgPace()':{0}", ex.Message));
				return 0;
			}
		}

		/// <summary>
		/// Calculates time needed to hit the given distance based on training location points
		/// </summary>
		/// <param name="trainingId"></param>
		/// <param name="maxDistance"></param>
		/// <returns></returns>
		public static double GetTotalTrainingTime(long trainingId, double maxDistance)
		{
			// Walks consecutive point pairs and adds up the leg distances from LatLonToKm until
			// the running total reaches maxDistance. It then returns the seconds between the first
			// point's SavedOn and the SavedOn of the point that crossed the distance.
			try
			{
				DateTime startDateTime = DateTime.MinValue;
				DateTime lastDateTime = DateTime.MinValue;

				List<TrainingPoint> points = DatabaseHelper.GetPointsForTraining(trainingId);
				double seconds = 0;
				double totalDist = 0;
				int dimensione = points.Count;
				for (int i = 1; i < dimensione; i++)
				{
					TrainingPoint pt = points[i];
					TrainingPoint prevPt = points[i - 1];
					// The start time is taken from the first point, where the first leg's distance
					// starts.
					if (i == 1)
					{
						startDateTime = prevPt.SavedOn;
					}

					// Each leg is rounded to two decimals before it is added. A leg of 0.004
					// therefore adds nothing, and many very short legs can keep the total below
					// maxDistance.
					totalDist = totalDist + Math.Round(Math.Abs(LocationHelper.LatLonToKm(prevPt.Latitude, prevPt.Longitude,
						pt.Latitude, pt.Longitude)), 2);

					if (totalDist >= maxDistance)
					{
						lastDateTime = pt.SavedOn;
						break;
					}
				}

				// If the distance is never reached, the last point's time is used, so the result
				// is the whole recorded time.
				if (lastDateTime == DateTime.MinValue && dimensione > 0)
				{
					lastDateTime = points[dimensione - 1].SavedOn;
				}

				// Both ends must have been set. With fewer than two points the loop never sets
				// startDateTime, so the method returns 0.
				if ((lastDateTime > DateTime.MinValue) && (startDateTime > DateTime.MinValue))
				{
					// Both times are converted to local time before they are subtracted.
					seconds = (lastDateTime.ToLocalTime() - startDateTime.ToLocalTime()).TotalSeconds;
				}

				return seconds;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetTotalTrainingTime()':{0}", ex.Message));
				return 0;
			}
		}

		/// <summary>
		/// Returns the smaller of the two durations, or the caller's own duration when there is no
		/// challenger.
		/// </summary>
		internal static double GetCommonTime(Training mytr, Training chgTr)
		{
			double commonTime = mytr.Duration;
			if (chgTr == null) return commonTime;

			if (mytr.Duration > chgTr.Duration)
				commonTime = chgTr.Duration;

			return commonTime;
		}


		/// <summary>
		/// Reads the "Minutes" and "Km" settings, each followed by the suffix. Voice help counts as
		/// on when either setting holds something other than an empty value or "0".
		/// </summary>
		internal static bool GetVocalHelpState(string suffix = "")
		{
			try
			{
				string startMinutes = DatabaseHelper.GetSetting("Minutes" + suffix);
				string startKm = DatabaseHelper.GetSetting("Km" + suffix);
				if (string.IsNullOrEmpty(startMinutes) || startMinutes == "0")
				{
					if (string.IsNullOrEmpty(startKm) || startKm == "0")
					{
						return false;
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'TrainingHelper.GetVocalHelpState()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// The result depends only on myTr's MyDistance against its OppoDistance, and a tie counts
		/// as a win. A null myTr is rethrown as a wrapped exception.
		/// </summary>
		public static bool AmIWinner(Training myTr, Training chgTr)
		{
			try
			{
				if (myTr.MyDistance >= myTr.OppoDistance)
					return true;

				else
					return false;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'TrainingHelper.AmIWinner()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Turns each training that can be resumed into a TrainingChoise. Any exception discards
		/// the partial list and returns null.
		/// </summary>
		internal static List<ITrainingChoise> GetTrainingToResume()
		{
			try
			{
				var trs = DatabaseHelper.GetTrainingsToResume();
				List<ITrainingChoise> list = new List<ITrainingChoise>();
				foreach (Training tr in trs)
				{
					string nickname = string.Empty;
					// Prefers the nickname stored on the challenger's training, looked up by
					// server id. It falls back to the training's own ChallengerNickname when the
					// lookup fails or gives an empty name.
					if (tr.ChallengerWith > 0)
					{
						Training chgTr = DatabaseHelper.GetTrainingByServerId(tr.ChallengerWith);
						if (chgTr != null)
							nickname = chgTr.ChallengerNickname;
					}

					if (string.IsNullOrEmpty(nickname))
						nickname = tr.ChallengerNickname;

					TrainingChoise choise = new TrainingChoise();
					choise.ChallengerWith = tr.ChallengerWith;
					// Converts through a string in the current culture. float.Parse reads back the
					// same format that ToString wrote.
					choise.Distance = float.Parse(tr.LastDistance.ToString());
					choise.Nickname = nickname;
					choise.OppoDistance = tr.OppoDistance;
					choise.TotalTime = tr.Duration;
					choise.TrainingDate = tr.StartOn;
					choise.TrainingMode = tr.TrainingMode;
					choise.TrainingType = tr.TrainingType;
					choise.OidFromServer = tr.Id;
					choise.AvPace = float.Parse(tr.LastPace.ToString());
					choise.CadenceSensor = tr.CadenceSensor;
					choise.HeartSensor = tr.HeartSensor;
					list.Add(choise);
				}

				return list;

			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// This is async void, so callers cannot await it and return before the speech ends.
		/// DeActivateSession runs only after Speak completes.
		/// </summary>
		internal static async void SpeechText(string textToSpeech)
		{
			var player = DependencyService.Get<IAudio>();
			player.ActivateSession();
			await Plugin.TextToSpeech.CrossTextToSpeech.Current.Speak(textToSpeech);
			player.DeActivateSession();
		}

		/// <summary>
		/// Calculates altitude difference from last saved point to the current altitude. 
		/// If there are no previous values, the difference returned is equal 0.
		/// </summary>
		/// <returns>The altitude diff.</returns>
		/// <param name="altitude"></param>
		/// <param name="savedPoints">Saved points.</param>
		/// <param name="fromStart">Calculates altitude difference from the starting altitude instead from the last saved one</param>
		internal static double GetAltitudeDiff(double altitude, List<TrainingPoint> savedPoints, bool fromStart = false)
		{
			// Uses as reference either the last saved point or, with fromStart, the first point
			// with ProgressiveDistance above 0. Example: altitude 120 against a reference altitude
			// of 100 gives 20.
			try
			{
				double diffAltt = 0;
				if (savedPoints == null || savedPoints.Count == 0)
					return diffAltt;

				TrainingPoint tr = null;
				if (fromStart)
				{
					for (int i = 0; i < savedPoints.Count; i++)
					{
						if (savedPoints[i].ProgressiveDistance > 0)
						{
							tr = savedPoints[i];
							break;
						}
					}
                    
					// If no saved point has moved yet, there is no starting reference, and the
					// difference is 0.
					if (tr == null) return diffAltt;
				}
				else
					tr = savedPoints[savedPoints.Count - 1];
				diffAltt = altitude - tr.Altitude;

				return diffAltt;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetAltitudeDiff()':{0}", ex.Message));
				return 0;
			}
		}

		/// <summary>
		/// Returns whichever extreme of DiffAltitudeFromStart has the larger magnitude, keeping its
		/// sign. Example: -30, 10 and 25 give a minimum of -30 and a maximum of 25, and since 25
		/// &lt; 30 the result is -30. Null entries are skipped, but a null first entry throws while
		/// seeding and is logged as 0.
		/// </summary>
		internal static double GetMaxDiffAltitude(List<TrainingPoint> savedPoints)
		{
			try
			{
				if (savedPoints == null || savedPoints.Count == 0)
					return 0;

				double maxDiffAltitude = 0;
				double minDiffAltittude;
                double maxDiffAltittude = minDiffAltittude = savedPoints[0].DiffAltitudeFromStart;
                foreach (var savedPoint in savedPoints)
				{
					if (savedPoint == null) continue;
					if (savedPoint.DiffAltitudeFromStart < minDiffAltittude)
						minDiffAltittude = savedPoint.DiffAltitudeFromStart;

					if (savedPoint.DiffAltitudeFromStart > maxDiffAltittude)
						maxDiffAltittude = savedPoint.DiffAltitudeFromStart;
				}

				// On equal magnitudes the positive maximum wins.
				if (maxDiffAltittude >= Math.Abs(minDiffAltittude))
					maxDiffAltitude = maxDiffAltittude;
				else
					maxDiffAltitude = minDiffAltittude;

				return maxDiffAltitude;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetMaxDiffAltitude()':{0}", ex.Message));
				return 0;
			}
		}

		/// <summary>
		/// Same as the overload above, but it stops at the first point beyond distance. The first
		/// point still seeds the minimum and maximum even when it lies beyond distance. Exceptions
		/// are rethrown instead of logged.
		/// </summary>
		internal static double GetMaxDiffAltitude(List<TrainingPoint> savedPoints, double distance)
		{
			try
			{
				if (savedPoints == null || savedPoints.Count == 0)
					return 0;

				double maxDiffAltitude = 0;
				double minDiffAltittude;
				double maxDiffAltittude = minDiffAltittude = savedPoints[0].DiffAltitudeFromStart;
				foreach (var savedPoint in savedPoints)
				{

					if (savedPoint.ProgressiveDistance > distance)
						break;

					if (savedPoint.DiffAltitudeFromStart < minDiffAltittude)
						minDiffAltittude = savedPoint.DiffAltitudeFromStart;

					if (savedPoint.DiffAltitudeFromStart > maxDiffAltittude)
						maxDiffAltittude = savedPoint.DiffAltitudeFromStart;
				}

				if (maxDiffAltittude >= Math.Abs(minDiffAltittude))
					maxDiffAltitude = maxDiffAltittude;
				else
					maxDiffAltitude = minDiffAltittude;

				return maxDiffAltitude;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'TrainingHelper.GetMaxDiffAltitude()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Adds up DiffAltitudeFromPrevPoint from index 1 until the first point beyond distance, so
		/// the first point's value is never included.
		/// </summary>
		internal static double GetDiffAltitudeAtDistance(List<TrainingPoint> points, int distance)
		{
			try
			{
				var dim = points.Count;
				double diffAlt = 0;
				for (int i = 1; i < dim; i++)
				{
					TrainingPoint point = points[i];
					if (point.ProgressiveDistance > distance)
						break;
					diffAlt = diffAlt + point.DiffAltitudeFromPrevPoint;
				}

				return diffAlt;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'TrainingHelper.GetDiffAltitudeAtDistance()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Returns the altitude of the last point at or within distance, scanning from index 1. It
		/// falls back to the first point when none qualifies, and returns 0 for an empty list.
		/// </summary>
		internal static double GetAltitudeAtDistance(List<TrainingPoint> points, int distance)
		{
			try
			{
				var dim = points.Count;
				double alt = 0;
                TrainingPoint point = null;
                for (int i = 1; i < dim; i++)
				{
					if (points[i].ProgressiveDistance > distance)
						break;
					point = points[i];
				}

			    if (point == null && points.Count > 0)
			        point = points[0];

                if (point != null)
                    alt = point.Altitude;

                return alt;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'TrainingHelper.GetAltitudeAtDistance()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// For each point within distance, the gradient is DiffAltitudeFromStart divided by
		/// ProgressiveDistance × 1000, times 100. Example: 20 over 0.5 gives 20 / 500 × 100 = 4.
		/// The result is the largest magnitude seen, never negative, because both extremes start at
		/// 0.
		/// </summary>
		internal static double GetGradientAtDistance(List<TrainingPoint> points, int distance)
		{
			try
			{
				if (distance <= 0)
					return 0;

				var dim = points.Count;
				double maxGradient = 0;
				double minGradient = 0;
				for (int i = 1; i < dim; i++)
				{
					if (points[i].ProgressiveDistance > distance)
						break;
					TrainingPoint point = points[i];
					// A point with ProgressiveDistance 0 makes this divisor 0. Double division
					// then gives ±Infinity, or NaN, which fails both comparisons below and is
					// ignored.
					double dist = (point.ProgressiveDistance * 1000);
					double gradient = (point.DiffAltitudeFromStart / dist) * 100;
					if (gradient > maxGradient)
						maxGradient = gradient;

					if (gradient < minGradient)
						minGradient = gradient;
				}

				if (maxGradient >= Math.Abs(minGradient))
					return maxGradient;
				else
					return Math.Abs(minGradient);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'TrainingHelper.GetGradientAtDistance()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Treats distance × 1000 as the length of the sloped path and diffAltitude as the rise. It
		/// solves for the horizontal run by Pythagoras and returns rise over run as a percentage.
		/// Example: distance 0.1 becomes 100, and a rise of 6 gives a run of √(10000 − 36) ≈ 99.82
		/// and about 6.01%.
		/// </summary>
		internal static double GetGradientAtDistance(double diffAltitude, double distance)
		{
			try
			{
				if (distance <= 0)
					return 0;
				distance = (distance * 1000);
				double distQ = (distance * distance);
				double altQ = (diffAltitude * diffAltitude);

				double grad = 0;
				// When the rise is longer than the path, no right triangle exists, and the fixed
				// value 30 is returned. When the two are equal, the run is 0 and the division
				// gives Infinity.
				if (distQ < altQ) //Not enough data
				{
					grad = 30;
				}
				else
				{
					double x = Math.Sqrt(distQ - altQ); //Pitagora
					grad = (diffAltitude / x) * 100;
				}
				return grad;

			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'TrainingHelper.GetGradientAtDistance()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Calculates slope in percentage
		/// </summary>
		/// <returns>The slope.</returns>
		/// <param name="savedPoints">Saved points.</param>
		internal static double GetRealSlope(double deltaAltitude, double deltaDistance, List<TrainingPoint> savedPoints, out Boolean valid)
		{
			try
			{
				if (savedPoints == null || savedPoints.Count == 0) //Training start
				{
					valid = true;
					return 0;
				}

				double slope = -1;
				deltaDistance = deltaDistance * 1000;
				if (deltaDistance > 0)
				{
					slope = (deltaAltitude / deltaDistance) * 100;
					if (slope > 18 || slope < -18) //Value not acceptable
					{
						// Math.Sign keeps the direction while the magnitude is limited to 18.
						slope = 18 * Math.Sign(slope);
					}

					valid = true;
				}
				else
				{
					valid = false;
				}

				return slope;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'TrainingHelper.GetRealSlope()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Returns the last point, or null for an empty list. A null list throws inside the try and
		/// is logged, which also gives null.
		/// </summary>
		internal static TrainingPoint GetLastSavedDistance(List<TrainingPoint> savedPoints)
		{
			try
			{
				if (savedPoints.Count > 0)
				{
					return (savedPoints[savedPoints.Count - 1]);
				}

                return null;
            }
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetLastSavedDistance()':{0}", ex.Message));
				return null;
			}
		}

		/// <summary>
		/// Returns the first point whose ProgressiveDistance is strictly beyond the target, not the
		/// last one before it. If none is beyond, it returns the last point, and null for an empty
		/// list. Example: points at 0.8, 1.1 and 1.4 searched for 1.0 give the 1.1 point.
		/// </summary>
		internal static TrainingPoint GetTrainingPointAtDistance(List<TrainingPoint> savedPoints, double distanceToSearch)
		{
		    TrainingPoint pt = null;
			foreach (TrainingPoint savedPoint in savedPoints)
			{
			    pt = savedPoint;
                if (savedPoint.ProgressiveDistance > distanceToSearch)
					break;
			}

			return pt;
		}

		internal static double GetMaxSlope(List<TrainingPoint> savedPoints)
		{
			// maxSlope is not updated inside the loop, so the filter keeps slopes above -100 and
			// up to 100 on points with positive altitude.
			double maxSlope = -100;
			List<int> slopes = new List<int>();
			foreach (var savedPoint in savedPoints)
			{
			    if (savedPoint != null && savedPoint.Slope > maxSlope && savedPoint.Slope <= 100 &&
			        savedPoint.Altitude > 0)
			    {
			        // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
			        // neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
			        slopes.Add(Convert.ToInt32(savedPoint.Slope));
			    }
			}

			maxSlope = calculateMaxSlope(slopes, true);

			// calculateMaxSlope returns -100 when no slope passes the filter, and that case is
			// reported as 0.
			if (maxSlope == -100) maxSlope = 0;
			return maxSlope;
		}

		/// <summary>
		/// Same as the overload above, limited to points up to distance. There is no null check on
		/// entries.
		/// </summary>
		internal static double GetMaxSlope(List<TrainingPoint> savedPoints, double distance)
		{
			double maxSlope = -100;
			List<int> slopes = new List<int>();
			foreach (var savedPoint in savedPoints)
			{
				if (savedPoint.ProgressiveDistance > distance)
					break;

				if (savedPoint.Slope > maxSlope && savedPoint.Slope <= 100 && savedPoint.Altitude > 0)
				{
				    slopes.Add(Convert.ToInt32(savedPoint.Slope));
				}
			}

			maxSlope = calculateMaxSlope(slopes, true);

			if (maxSlope == -100) maxSlope = 0;
			return maxSlope;
		}

		/// <summary>
		/// Same selection, but only for points in the range above startDistance and up to distance.
		/// </summary>
		internal static double GetMaxSlopeSegment(List<TrainingPoint> savedPoints, double distance, double startDistance)
		{
			double maxSlope = -100;
			List<int> slopes = new List<int>();
			foreach (var savedPoint in savedPoints)
			{
				if (savedPoint.ProgressiveDistance > distance)
					break;

				if (savedPoint.ProgressiveDistance > startDistance && savedPoint.ProgressiveDistance <= distance &&
				    savedPoint.Slope > maxSlope && savedPoint.Slope <= 100 && savedPoint.Altitude > 0)
				{
				    slopes.Add(Convert.ToInt32(savedPoint.Slope));
                }
			}

			maxSlope = calculateMaxSlope(slopes, true);

			if (maxSlope == -100) maxSlope = 0;
			return maxSlope;
		}

		/// <summary>
		/// Sorts the list in place, counts how often each integer slope occurs and keeps only the
		/// common values. These are values seen at least 3 times, or failing that at least 2, or
		/// failing that any value. Without maxFromZero it returns the largest kept value. With
		/// maxFromZero it returns the kept value with the larger magnitude, and ties go to the
		/// positive one. Example: -7 ×4, 5 ×3 and 8 ×1 keep -7 and 5, and since |-7| &gt; 5 the
		/// result is -7.
		/// </summary>
		private static double calculateMaxSlope(List<int> slopes, bool maxFromZero = false)
		{
			double maxSlope = -100;
			slopes.Sort();
			Dictionary<int, int> freq = new Dictionary<int, int>();
			List<int> usedVals = new List<int>();
			int count = slopes.Count;
			for (int i = 0; i < count; i++)
			{
				int val = slopes[i];
				// Because the list is sorted, equal values are adjacent, and each distinct value
				// is counted only once.
				if (usedVals.IndexOf(val) != -1)
				{
					continue;
				}

				int cpt = 0;
				for (int j = 0; j < count; j++)
					if (slopes[j] == val)
						cpt++;
				usedVals.Add(val);
				freq.Add(val, cpt);
			}

			// Keys enter freq in ascending order, and the code below reads the first and last kept
			// entries as the smallest and largest.
			List<int> slopesToConsider = new List<int>();
			// Each lower threshold is tried only while nothing has been kept, so the list is never
			// filled twice.
			getSlopesToConsider(ref slopesToConsider, freq, 3);
			if (slopesToConsider.Count == 0)
				getSlopesToConsider(ref slopesToConsider, freq, 2);

			if (slopesToConsider.Count == 0)
				getSlopesToConsider(ref slopesToConsider, freq, 1);

			if (!maxFromZero)
			{
				foreach (int slopeToConsider in slopesToConsider)
				{
					if (slopeToConsider > maxSlope)
						maxSlope = slopeToConsider;
				}
			}
			else
			{
				// An empty list leaves the -100 result, which callers turn into 0.
				if (slopesToConsider.Count > 0)
				{
					int dim = slopesToConsider.Count;
					int minSlope = slopesToConsider[0];
					int maxOfSlopes = slopesToConsider[dim - 1];
					if (minSlope >= 0)
						maxSlope = maxOfSlopes;
					else
					{
						if (maxOfSlopes <= 0)
							maxSlope = maxOfSlopes;
						else
						{
							if (Math.Abs(minSlope) > maxOfSlopes)
								maxSlope = minSlope;
							else
								maxSlope = maxOfSlopes;
						}
					}
				}
			}

			return maxSlope;
		}

		/// <summary>
		/// Appends every slope whose count reaches freqTarget, without clearing what the list
		/// already holds.
		/// </summary>
		private static void getSlopesToConsider(ref List<int> slopesToConsider, Dictionary<int, int> slopesFreq,
			int freqTarget)
		{
			foreach (KeyValuePair<int, int> keyValuePair in slopesFreq)
			{
				if (keyValuePair.Value >= freqTarget)
					slopesToConsider.Add(keyValuePair.Key);
			}
		}

		/// <summary>
		/// Uses the eleventh point when there are more than 10 points, otherwise the first point.
		/// It returns 0 for a null or empty list.
		/// </summary>
		internal static double GetFirstAltitude(List<TrainingPoint> points)
		{
			double firstAlt = 0;

			if (points != null && points.Count > 0)
			{
				if (points.Count > 10)
					firstAlt = points[10].Altitude;
				else
					firstAlt = points[0].Altitude;
			}

			return firstAlt;
		}

		/// <summary>
		/// Returns the last positive altitude among points up to distance. Zero or negative
		/// altitudes are skipped, and if none remains the result is 0.
		/// </summary>
		internal static double GetLastAltitude(List<TrainingPoint> points, double distance)
		{
			double lastAlt = 0;
			foreach (var point in points)
			{
			    if (point.ProgressiveDistance > distance)
				    break;
                
				if (point.Altitude > 0)
					lastAlt = point.Altitude;
			}

			return lastAlt;
		}

		/// <summary>
		/// Returns the DiffAltitudeFromStart of the last point at or before stepDistance, or 0 if
		/// the first point is already beyond it.
		/// </summary>
		internal static double GetLastDiffAltitudeFromStartAtDistance(List<TrainingPoint> points, int stepDistance)
		{
			double lastDAlt = 0;
			foreach (TrainingPoint point in points)
			{
				if (point.ProgressiveDistance > stepDistance)
					break;

			    lastDAlt = point.DiffAltitudeFromStart;
			}

			return lastDAlt;
		}

		/// <summary>
		/// Builds the share text from the localized base text, a pace for running or an average
		/// speed otherwise, and the average power. It then copies the text to the clipboard and
		/// opens the share dialog. Any failure before the dialog is scheduled is logged, not
		/// thrown.
		/// </summary>
		public static void ShareToSocial(Training tr, List<TrainingPoint> points, List<TrainingPoint> chgPoints)
		{

			try
			{
				var typeToShare = tr.TrainingType;
				string trainingImpression = "";

				User u = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
				GetTrainingLocationStart(points);
				string um = DatabaseHelper.GetUm();
				string[] formatTime = LayoutHelper.GetFormattedDuration(tr.Duration.ToString()).Split(new string[] {":"}, System.StringSplitOptions.RemoveEmptyEntries);
				var realDist = tr.MyDistance;
				// Under "Mi", the distance is multiplied by the kilometre-to-mile factor 0.621371
				// before it is shown.
				if (um == "Mi")
					realDist = realDist * 0.6213710;

				double avgSpeed = 0;
				// Uses the list-based string overload, rounded to two decimals. An empty result
				// parses as a failure and leaves 0.
				Double.TryParse(GetAvgSpeed(points), out avgSpeed);
				// Every training type other than "Running" is labelled and described as biking.
				if (typeToShare == "Running")
				{
					typeToShare = AppResources.Running;
					trainingImpression = LayoutHelper.GetReportAvgPace(tr.Id, realDist, tr.Duration);
					trainingImpression = string.Format("{0} {1} min/{2}", AppResources.Pace, trainingImpression, um);
				}
				else
				{
					typeToShare = AppResources.Biking;
					trainingImpression = string.Format("{0} {1} {2}h", AppResources.ReportLabelAvgSpeed, LayoutHelper.GetFormattedKmTeltalioManner(avgSpeed.ToString(), true).Trim(), um);
				}

                string textToShare = Helper.LocalizationHelper.GetLocalizedShareText(u, Math.Round(realDist, 2), um, formatTime);

                if (!string.IsNullOrEmpty(trainingImpression))
                {
                    textToShare = string.Format("{0}{1} {2}", textToShare, Environment.NewLine, trainingImpression);
                }

                // The cast truncates toward zero, so an average of 187.9 is shared as "187".
                string avgPower = ((int)GetAvgPower(points)).ToString();
				textToShare = textToShare + string.Format(" {0} {1}w", AppResources.AvgPowerSocialShare, avgPower);

				CrossShare.Current.SetClipboardText(textToShare);
				// The dialog is opened on the UI thread as a fire-and-forget call. The method
				// returns before it is shown, and errors inside the lambda do not reach this
				// catch.
				Device.BeginInvokeOnMainThread(async () => {
					await DependencyService.Get<IShare>().Show(textToShare, false);
				});
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'ShareToSocial()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Averages only points with positive power, so zero readings do not dilute the result.
		/// Example: 0, 200 and 100 give 150. A null or empty list, or no positive power, gives 0.
		/// </summary>
		public static double GetAvgPower(List<TrainingPoint> points)
		{
			try
			{
				if (points != null && points.Count > 0)
				{
					double avg = 0;
					int count = 0;
					foreach (TrainingPoint point in points)
					{
						if (point.Power > 0)
						{
							avg = avg + point.Power;
							count++;
						}
					}

					if (count != 0)
						return (avg / count);
				}

				return 0;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetAvgPower()':{0}", ex.Message));
				return 0;
			}
		}

		/// <summary>
		/// Looks up the city of the first point that has moved, falling back to the first point.
		/// Then it replaces the listed accented letters. A null list throws in the foreach and is
		/// logged, which gives an empty string.
		/// </summary>
		private static string GetTrainingLocationStart(List<TrainingPoint> points)
		{
			try
			{
				var location = string.Empty;
				foreach (TrainingPoint point in points)
				{
					if (point.ProgressiveDistance > 0)
					{
						location = LocationHelper.GetCityFromLatLon(point.Latitude, point.Longitude);
						break;
					}
				}

				if (string.IsNullOrEmpty(location) && points != null && points.Count > 0)
					location = LocationHelper.GetCityFromLatLon(points[0].Latitude, points[0].Longitude);

				if (!string.IsNullOrEmpty(location))
					location = replaceAccents(location);

				return location;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GetTrainingLocationStart()':{0}", ex.Message));
				return string.Empty;
			}
		}

		/// <summary>
		/// Replaces only the seven lowercase letters listed. Uppercase or other accented characters
		/// pass through unchanged.
		/// </summary>
		private static string replaceAccents(string location)
		{
			location = location.Replace("ì", "i");
			location = location.Replace("à", "a");
			location = location.Replace("è", "e");
			location = location.Replace("ù", "u");
			location = location.Replace("ò", "o");
			location = location.Replace("é", "e");
			location = location.Replace("ç", "c");

			return location;
		}

		/// <summary>
		/// Returns the first point that has moved, or the first point, or a default Position for an
		/// empty list. A null list throws, because there is no try here.
		/// </summary>
		internal static Position GetStartPos(List<TrainingPoint> points)
		{
			foreach (TrainingPoint point in points)
			{
				if (point.ProgressiveDistance > 0)
				{
					return new Position(point.Latitude, point.Longitude);
				}
			}

		    if (points.Count > 0)
		    {
		        TrainingPoint st = points[0];
                return new Position(st.Latitude, st.Longitude);
		    }

            return new Position();
        }

		/// <summary>
		/// The order of checks matters. No logged-in user gives an empty string, and a non-positive
		/// id means no challenge. The virtual-opponent flag is checked before the self-match, so a
		/// virtual challenge is reported even when the id equals the user's own server id.
		/// </summary>
		internal static string GetTrainingMode(long chgServerId)
		{
			User u = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
			if(u == null)
				return string.Empty;
			
			if (chgServerId <= 0)
			{
				return AppResources.NoChallenge;
			}
			if (SettingsHelper.ChgIsPC)
			{
				return AppResources.ChallengeVirtualUser;
			}
			if (chgServerId == u.IdFromServer)
			{
				return AppResources.ChallengeMyself;
			}

			return AppResources.ChallengeRealUser;
		}

		/// <summary>
		/// Calculate Power using general formulas for power calculation.
		/// </summary>
		/// <param name="weight"></param>
		/// <param name="speed"></param>
		/// <param name="slope"></param>
		/// <returns></returns>
		public static double CalculateStabilizedPower(double weight, double speed, double slope, List<TrainingPoint> savedTrainingPoint)
		{
			//Non ci può essere potenza con pendenze negative superiori al 4
			if (slope <= -4)
				return 0;

			// The gravity coefficient is 0 up to a 2% slope, 1 above 2% and up to 3%, and 1.5
			// above 3%.
			double coefficientOfFriction = 0;
			if (slope > 2 && slope <= 3)
				coefficientOfFriction = 1;
			else
				if (slope > 3)
				coefficientOfFriction = 1.5;

			// The air coefficient is 0.05 from above -4 to -2, 0.165 from above -2 to 3, and 0.2
			// above 3.
			double coefficientOfAirResistance = 0;
			if (slope > -4 && slope <= -2)
				coefficientOfAirResistance = 0.05;
			else
				if (slope > -2 && slope <= 3)
				coefficientOfAirResistance = 0.165;
			else
				if (slope > 3)
				coefficientOfAirResistance = 0.2;

            //Speed calculated with GPS
            double p0 = (0.005 * weight) * 9.81 * speed;

            //Speed calculated with GPS
            double p1 = (coefficientOfFriction * weight) * 9.81 * (slope / 100) * speed;

            //Span speed calculated by GPS
            double p2 = coefficientOfAirResistance * (Math.Pow(speed, 3));

			//Non è un valore corretto di potenza se assume valore negativo
			if (p1 < 0 || slope <=2)
				p1 = 0; //il p1 è la forza di gravità

			// Total power is rolling plus gravity plus air resistance. Example: weight 80, speed 8
			// and slope 5 give p0 = 31.39, p1 = 1.5×80×9.81×0.05×8 = 470.88 and p2 = 0.2×512 =
			// 102.4, a total of about 604.67.
			double power = p0 + p1 + p2;

            // On a sustained fast descent the power is capped at 150. This needs at least three
            // saved points, with the current and the last two speeds above 25 and all three slopes
            // below -2.
            if (savedTrainingPoint != null && savedTrainingPoint.Count >= 3)
            {
                double last_speed = savedTrainingPoint[savedTrainingPoint.Count - 1].Speed;
                double prev_speed = savedTrainingPoint[savedTrainingPoint.Count - 2].Speed;
                double last_slope = savedTrainingPoint[savedTrainingPoint.Count - 1].Slope;
                double prev_slope = savedTrainingPoint[savedTrainingPoint.Count - 2].Slope;

                if (speed > 25 && last_speed > 25 && prev_speed > 25 && slope < -2 && last_slope < -2 && prev_slope < -2 && power > 150)
                    power = 150;
            }

            // Whatever the inputs, the result never exceeds 700.
            if (power > 700)
                return 700;
            return power;
		}


        /// <summary>
        /// Loads the training's points, works out averages and a peak power, and saves the
        /// TrainingStat marked ToSync. The peak adds a kinetic term to each point's recorded power,
        /// weight × (Δv / Δt) × v, with km/h speeds turned into m/s by dividing by 3.6. Example:
        /// weight 80 going from 14.4 to 18 km/h in 2 s gives 80 × 1 / 2 × 5 = 200 added.
        /// </summary>
        public static TrainingStat GenerateTrainingStat(Training tr)
        {
            try
            {
                float avPace = 0;
                float duration = 0;
                float avHeartRate = 0;
                float avSpeed = 0;
                float distance = 0;
                double avPowerNoZero = 0;
                double maxPower = 0;
                int trainingPointCounter = 0;
                int trainingPointNoZero = 0;

                double weight = DatabaseHelper.GetTotalWeight();

                if (tr != null)
                {
                    if (tr.Duration > 0)
                        duration = tr.Duration;
                }
                
                //Media potenza registrata e velocità
                var savedTrainingPoint = DatabaseHelper.GetPointsForTraining(tr.Id);               
                // With one point or none, all averages stay 0, and only the duration is kept.
                if(tr != null && savedTrainingPoint != null && savedTrainingPoint.Count > 1)
                {
                    foreach (TrainingPoint point in savedTrainingPoint)
                    {

                        if (trainingPointCounter != 0)
                        {
                            var prevPointToCompare = savedTrainingPoint[trainingPointCounter - 1];
                            if (prevPointToCompare != null)
                            {                                
                                //euristic potential power
                                double pointsTimeDiff = point.SavedOn.Subtract(prevPointToCompare.SavedOn).TotalSeconds;                           
                                double pointSpeed = point.Speed / 3.6;
                                double prevPointToCompareSpeed = prevPointToCompare.Speed / 3.6;
                                double higherPowerNoZero = (weight * (pointSpeed - prevPointToCompareSpeed) / pointsTimeDiff) * pointSpeed;
                                // Slowing down gives a negative kinetic term, which is dropped so
                                // it cannot lower the recorded power.
                                if (higherPowerNoZero < 0)
                                    higherPowerNoZero = 0;
                                double potPower = point.Power + higherPowerNoZero;
                                if (potPower > maxPower)
                                    maxPower = potPower;
                            }
                           
                        }

                        // Every point's power is summed, but only points with positive power are
                        // counted. The average in AvgPower therefore ignores zero readings.
                        avPowerNoZero += point.Power;

                        avSpeed += Math.Abs(point.Speed);
                        avHeartRate += point.HeartRate;
                        trainingPointCounter++;

                        if (point.Power > 0)
                            trainingPointNoZero++;
                    }
                    // Speed and heart rate are averaged over all points, speed by its absolute
                    // value.
                    avSpeed = avSpeed / savedTrainingPoint.Count;
                    // The distance is the last point's ProgressiveDistance, converted through a
                    // string in the current culture.
                    distance = float.Parse(savedTrainingPoint[savedTrainingPoint.Count - 1].ProgressiveDistance.ToString());
                    avPace = float.Parse(tr.LastPace.ToString());
                    avHeartRate = avHeartRate / savedTrainingPoint.Count;
                    // The NaN guards stop a NaN input from being stored in the stat.
                    if (float.IsNaN(avHeartRate)) avHeartRate = 0;
                    if (float.IsNaN(avSpeed)) avSpeed = 0;
                    if (float.IsNaN(avPace)) avPace = 0;
                    if (float.IsNaN(distance)) distance = 0;
                    if (float.IsNaN(duration)) duration = 0;
                }

                TrainingStat trStat = new TrainingStat();
                trStat.AvHeartRate = avHeartRate;
                trStat.AvSpeed = avSpeed;
                trStat.AvPace = avPace;
                trStat.Distance = distance;
                trStat.TotalTime = duration;
                trStat.AvgPower = trainingPointNoZero != 0 ? (float)avPowerNoZero / trainingPointNoZero : 0;
                trStat.MaxPower = 0;
                if (maxPower > 0)
                    trStat.MaxPower = (float)maxPower;
                trStat.TrainingId = tr.Id;
                trStat.ToSync = true;
                DatabaseHelper.SaveTrainingStat(trStat, false);

                return trStat;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'TrainingHelper.GenerateTrainingStat()':{0}", ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Returns the population standard deviation, dividing by count and not count − 1. Fewer
        /// than two values, or null, give 0. Example: 2, 4, 4, 4, 5, 5, 7 and 9 have mean 5 and a
        /// squared sum of 32, so the result is √(32 / 8) = 2.
        /// </summary>
        public static double GetStandardDeviation(List<double> values)
        {
            double ret = 0;
            if (values != null)
            {
                //Compute the Average      
                int count = values.Count();
                if (count > 1)
                {
                    double avg = values.Average();
                    //Perform the Sum of (value-avg)^2        
                    double sum = values.Sum(d => (d - avg) * (d - avg));

                    //Put it all together      
                    ret = Math.Sqrt((sum) / count);
                }
            }
            return ret;
        }

	    /// <summary>
	    /// Smooths the current slope against recent history. If its category differs from both the
	    /// last point's Slope and RealSlope categories, the current slope is replaced. It is also
	    /// replaced if the category matches the last Slope but differs from it by more than 4. The
	    /// replacement is the average of the trailing run of points whose Slope shares the last
	    /// point's category. Finally a positive slope is capped at 10 / speed² × 100.
	    /// </summary>
	    internal static double GetNormalizedSlope(List<TrainingPoint> savedPoints, double currentRealSlope, double speed)
	    {
	        try
	        {
	            double normalizedSlope = currentRealSlope;
	            if (savedPoints != null && savedPoints.Count > 0)
	            {
	                //Se è partito in discesa e si trova in salita calcola la media altrimenti mette normalized altrimenti mette realslope
	                if (GetSlopeType(currentRealSlope) != GetSlopeType(savedPoints[savedPoints.Count - 1].Slope) &&
	                    GetSlopeType(currentRealSlope) != GetSlopeType(savedPoints[savedPoints.Count - 1].RealSlope))
	                {
	                    int countWithSameSlope = 0;
	                    double avgSameSlope = 0;
	                    // The run always contains at least the last point, so the count is at
	                    // least 1. Example: trailing slopes -4 and -3 under a current 5 give -3.5.
	                    for (int i = savedPoints.Count - 1; i >= 0; i--)
	                    {
	                        if (GetSlopeType(savedPoints[i].Slope) != GetSlopeType(savedPoints[savedPoints.Count - 1].Slope))
	                            break;

	                        avgSameSlope += savedPoints[i].Slope;
	                        countWithSameSlope++;
	                    }

	                    if (countWithSameSlope > 0)
	                        normalizedSlope = avgSameSlope / countWithSameSlope;
	                }
	                else
	                {
	                    if (GetSlopeType(normalizedSlope) ==
	                        GetSlopeType(savedPoints[savedPoints.Count - 1].Slope) &&
	                        Math.Abs(savedPoints[savedPoints.Count - 1].Slope - normalizedSlope) > 4)
	                    {
	                        int countWithSameSlope = 0;
	                        double avgSameSlope = 0;
	                        for (int i = savedPoints.Count - 1; i >= 0; i--)
	                        {
	                            if (GetSlopeType(savedPoints[i].Slope) !=
	                                GetSlopeType(savedPoints[savedPoints.Count - 1].Slope))
	                                break;

	                            avgSameSlope += savedPoints[i].Slope;
	                            countWithSameSlope++;

	                        }

	                        if (countWithSameSlope > 0)
	                            normalizedSlope = avgSameSlope / countWithSameSlope;

	                    }
	                }
	            }

	            if(normalizedSlope > 0 && speed > 0)
	            {
	                // The cap tightens as speed rises. Speed 10 allows 10%, and speed 20 allows
	                // only 2.5%.
	                double speedThreshold = (10 / (Math.Pow(speed, 2)) * 100);
	                if(normalizedSlope > speedThreshold)
                    {
	                    normalizedSlope = speedThreshold;
	                }
                }

	            return normalizedSlope;
	        }
	        catch (Exception ex)
	        {
	            throw new Exception(string.Format("Error in 'TrainingHelper.GetNormalizedSlope()':{0}", ex.Message));
	        }
	    }

	    internal enum SlopeType
	    {
	        Discesa,
            Pianura,
            Salita
	    }

	    /// <summary>
	    /// Below -2 is Discesa and above 2 is Salita. Anything from -2 to 2, including both ends,
	    /// is Pianura.
	    /// </summary>
	    internal static SlopeType GetSlopeType(double slope)
	    {
	        try
	        {
	            if (slope < -2)
	                return SlopeType.Discesa;

	            if (slope > 2)
	                return SlopeType.Salita;

	            return SlopeType.Pianura;
            }
	        catch (Exception ex)
	        {
	            throw new Exception(string.Format("Error in 'TrainingHelper.GetSlopeType()':{0}", ex.Message));
            }
	    }

	    /// <summary>
	    /// Averages the positive power of points whose ProgressiveDistance falls in the inclusive
	    /// range and stops at the first point past it. A null list or a reversed range gives 0.
	    /// </summary>
	    internal static double GetAvgPowerPerStep(List<TrainingPoint> points, double fromStepDistance, double toStepDistance)
	    {
	        try
	        {
	            if (points == null || fromStepDistance > toStepDistance)
	                return 0;

	            List<TrainingPoint> stepPoints = new List<TrainingPoint>();
	            foreach (TrainingPoint point in points)
	            {
	                if (point.ProgressiveDistance > toStepDistance)
	                    break;
	                if (point.ProgressiveDistance >= fromStepDistance && point.ProgressiveDistance <= toStepDistance)
	                {
	                    stepPoints.Add(point);
	                }
	            }

	            return GetAvgPower(stepPoints);
            }
	        catch (Exception ex)
	        {
	            throw new Exception(string.Format("Error in 'TrainingHelper.GetAvgPowerPerStep()':{0}", ex.Message));
	        }
	    }
	}
}
