/*
 * Last registration step. It receives the partly filled Registration, lets the user choose gender,
 * activity, birth date and weights, and on Subscribe replaces missing or out-of-range values with
 * defaults. It then saves the user through DatabaseHelper, marks the session as logged in through
 * SettingsHelper, stores activity and weight settings, and opens ActivitySelection. Order matters:
 * the user is created before its ID is read, and the logged user ID is set before the user is
 * reloaded. Changing the gender swaps the default weight shown, unless the user typed their own.
 */
using System;

using Xamarin.Forms;
using Xamarin.Auth;

namespace Challenger.UserRegistration
{
	public partial class OptionalFieldsPage : ContentPage
	{
        public Registration _Registration;
        public bool _SocialLogin;
        public GoogleUser _SocialUser;

        public OptionalFieldsPage ()
		{
			InitializeComponent ();
		}

        public OptionalFieldsPage (Registration registration, bool socialLogin, GoogleUser socialUser)
        {
            InitializeComponent();

            _Registration = registration;
            _SocialLogin = socialLogin;
            _SocialUser = socialUser;

            GenderPicker.ItemsSource = new System.Collections.Generic.List<string> { Challenger.Resources.AppResources.Male, Challenger.Resources.AppResources.Female };
            ActivityPicker.ItemsSource = new System.Collections.Generic.List<string> { Challenger.Resources.AppResources.Biking, Challenger.Resources.AppResources.Running };

            if (socialLogin && socialUser != null)
            {
                DateTime birthday;
                // The birthday is parsed with the invariant culture; if parsing fails, the date
                // picker keeps its default date.
                if (DateTime.TryParse(socialUser.Birthday, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out birthday))
                    BirthDateTextBox.Date = birthday;

                // Only the exact value "male" selects Male; any other non-empty gender selects
                // Female.
                if(!string.IsNullOrEmpty(_SocialUser.Gender))
                    GenderPicker.SelectedIndex = socialUser.Gender == "male" ? 0 : 1;
            }
            // When no gender was taken from the social user, Male (index 0) is preselected so the
            // picker is never empty.
            if (GenderPicker.SelectedIndex == -1)
                GenderPicker.SelectedIndex = 0;


        }

        void ButtonSubscribe_Clicked(object sender, EventArgs e)
        {
            try
            {
                //Check data...and put default data* on fields
                if (GenderPicker.SelectedIndex == 1)
                    _Registration.Gender = Gender.Female.ToString();
                else
                    _Registration.Gender = Gender.Male.ToString();

                // TryParse uses the current culture; if it fails, the Registration keeps the
                // weight it already had and the check below still applies.
                double weight = -1;
                var isWeightDouble = double.TryParse(WeightTextBox.Text, out weight);
                if (isWeightDouble)
                    _Registration.Weight = weight;

                // Any weight below 1 becomes the gender default: 55 for Female, 75 for Male.
                if (_Registration.Weight < 1)
                {
                    if (_Registration.Gender == Gender.Female.ToString())
                    {
                        //55*
                        _Registration.Weight = 55;
                    }
                    else
                    {
                        //75*
                        _Registration.Weight = 75;
                    }
                }

                double bikeWeight = -1;
                var isBikeWeightDouble = double.TryParse(BikeWeightTextBox.Text, out bikeWeight);
                if (isBikeWeightDouble)
                    _Registration.BikeWeight = bikeWeight;

                // The bike follows the same rule: anything below 1 becomes 8.
                if (_Registration.BikeWeight < 1)
                {
                    //8*
                    _Registration.BikeWeight = 8;
                }

                // Index 1 is Running in the activity list and is stored as "Race"; anything else,
                // including no selection, is stored as "Bike".
                if (ActivityPicker.SelectedIndex == 1)
                    _Registration.Activity = "Race";
                else
                    _Registration.Activity = "Bike";

                // The invariant culture fixes the separator, so 5 March 1990 is always stored as
                // "05/03/1990".
                _Registration.DateOfBirth = BirthDateTextBox.Date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                _Registration.License = License.Trial.ToString();
                _Registration.Level = 0;

                // A social login has no password, so an empty string is stored in place of the MD5
                // hash.
                if (_SocialLogin)
                    DatabaseHelper.CreateOrUpdateUser(_Registration, _Registration.Email, string.Empty);
                else
                    DatabaseHelper.CreateOrUpdateUser(_Registration, _Registration.Email, DatabaseHelper.MD5Hash(_Registration.Password));

                // This is read after CreateOrUpdateUser; the ID is then used for the login log,
                // the automatic-login flag and the user lookup below.
                var userId = DatabaseHelper.GetLoggedUserId();

                //USER LOGGED
                SettingsHelper.IsLogged = true;
                SettingsHelper.LoggedUserId = userId;

                var settings = new System.Collections.Generic.Dictionary<string, string>();
                // The stored code is mapped back to the localised name: "Race" saves Running, and
                // anything else saves Biking.
                settings.Add("ActivityType", _Registration.Activity == "Race" ? Challenger.Resources.AppResources.Running : Challenger.Resources.AppResources.Biking);
                DatabaseHelper.SaveSettings(settings);

                DatabaseHelper.AddLoginLog(userId);
                SettingsHelper.LoggedUserEmail = _Registration.Email;
                DatabaseHelper.SetAutomaticLoginFlag(userId, false);

                // The user is looked up by the ID just stored in SettingsHelper, so this line must
                // stay after that assignment.
                var user = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
                if (user != null)
                {
                    var loggedUserSettings = new System.Collections.Generic.Dictionary<string, string>();
                    // Both values are truncated to int before comparing. For example, a stored
                    // "75.0" and a weight of 75.4 both give 75, so nothing is saved; only positive
                    // values that differ are written. A missing or non-numeric setting makes
                    // double.Parse throw, which the catch wraps.
                    if ((int)double.Parse(DatabaseHelper.GetSetting("BikeWeight")) != (int)user.BikeWeight && user.BikeWeight > 0)
                        loggedUserSettings.Add("BikeWeight", user.BikeWeight.ToString());
                    if ((int)double.Parse(DatabaseHelper.GetSetting("Weight")) != (int)user.Weight && user.Weight > 0)
                        loggedUserSettings.Add("Weight", user.Weight.ToString());

                    DatabaseHelper.SaveSettings(loggedUserSettings);
                }

                ActivitySelection page = new ActivitySelection(true);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in ButtonSubscribe_Clicked => {0}", ex.Message));
            }
        }

        void Handle_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Only a box still holding the other default is changed, so 75 becomes 55 when
                // index 1 is chosen, while a weight the user typed is kept. The check only
                // requires the sender to be a Picker, not a particular one.
                if (sender is Picker && (sender as Picker).SelectedIndex == 1 && WeightTextBox.Text == "75")
                    WeightTextBox.Text = "55";
                else if (sender is Picker && (sender as Picker).SelectedIndex == 0 && WeightTextBox.Text == "55")
                    WeightTextBox.Text = "75";
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in Handle_SelectedIndexChanged => {0}", ex.Message));
            }
        }
    }
}
