using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Challenger.Tests.Driver
{
    // The app's platform set up inside the test process, as MainActivity does it, over a fresh database in a new
    // HOME: for tests of the rules the pages rest on (DatabaseHelper, TrainingHelper, ...).
    static class InProcess
    {
        static readonly object Gate = new object();
        static bool _ready;

        public static void Init()
        {
            lock (Gate)
            {
                if (_ready)
                {
                    return;
                }
                Environment.SetEnvironmentVariable("HOME", Paths.NewHome());
                Android.App.Application.Context = new Android.App.Application();
                Xamarin.Forms.Forms.Init(new Challenger.Droid.MainActivity(), null);
                DatabaseHelper.CreateDatabase();
                DatabaseHelper.SaveDefaultSettings();
                _ready = true;
            }
        }

        // A new user of the database, signed in, known to the server under the id (0: not sent yet).
        public static User SignedIn(long idFromServer = 0, string gender = "Male")
        {
            Init();
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            DatabaseHelper.CreateOrUpdateUser(new Registration { Email = email, Nickname = email.Substring(0, 8), License = "Trial", Gender = gender, Activity = "Race", Weight = 70 }, email, "x");
            User user = UserNamed(email);
            user.IdFromServer = idFromServer;
            using (var connection = DependencyService.Get<ISQLite>().GetConnection())
            {
                connection.Update(user);
            }
            SettingsHelper.LoggedUserId = user.Id;
            return user;
        }

        public static User UserNamed(string email)
        {
            using (var connection = DependencyService.Get<ISQLite>().GetConnection())
            {
                return connection.Query<User>("SELECT * FROM User WHERE UserName = ?", email).FirstOrDefault();
            }
        }

        // The training stored, with its points if any.
        public static Training Store(Training training, IEnumerable<TrainingPoint> points = null)
        {
            using (var connection = DependencyService.Get<ISQLite>().GetConnection())
            {
                connection.Insert(training);
                foreach (TrainingPoint point in points ?? new TrainingPoint[0])
                {
                    point.TrainingId = training.Id;
                    connection.Insert(point);
                }
            }
            return training;
        }

        // Points going north from the latitude, a point every 5 s.
        public static List<TrainingPoint> Route(double lat, int count, double kmPerPoint)
        {
            return Enumerable.Range(0, count).Select(i => new TrainingPoint
            {
                SavedOn = new DateTime(2026, 5, 4, 9, 0, 0).AddSeconds(i * 5),
                Latitude = lat + i * kmPerPoint / 111.195,
                Longitude = 9.19,
                Altitude = 118,
                Speed = (float)(kmPerPoint * 720),
                ProgressiveDistance = i * kmPerPoint
            }).ToList();
        }

        // A page and all the views in it.
        public static IEnumerable<Element> Views(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var view in Views(child))
                {
                    yield return view;
                }
            }
        }
    }
}
