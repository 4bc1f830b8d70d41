/*
 * First registration step. The constructor fills the country and "heard about" pickers and marks
 * the required labels with an asterisk. For a social login it also hides the password fields and
 * prefills name, email and a nickname from the GoogleUser. The Next handler checks, in order, for
 * empty fields, then email format, nickname availability, password confirmation and email
 * availability through the IService dependency, stopping at the first failure with an alert. When
 * all checks pass it builds a Registration and pushes OptionalFieldsPage with it and the
 * social-login data.
 */
using System;
using System.Text.RegularExpressions;

using Xamarin.Forms;
using Xamarin.Auth;
using System.Net.Http;

namespace Challenger.UserRegistration
{

	public partial class MandatoryFieldsPage : ContentPage
	{
        /// <summary>
        /// When true, the password fields are not required, and the value is passed on unchanged to
        /// the next page.
        /// </summary>
        public bool _SocialLogin;
        public GoogleUser _SocialUser;

        public MandatoryFieldsPage()
		{
			InitializeComponent ();
		}

        public MandatoryFieldsPage(bool socialLogin = false, GoogleUser socialUser = null)
        {
            InitializeComponent();

            _SocialLogin = socialLogin;
            _SocialUser = socialUser;

            string[] countries = SettingsHelper.CountriesEN;
            // Any culture name containing "it" selects the Italian country list; every other
            // culture gets the English list.
            if (Challenger.Resources.AppResources.Culture.Name.ToLower().Contains("it"))
                countries = SettingsHelper.Countries;

            foreach (var c in countries)
                CountryPicker.Items.Add(c);

            // The store entry is the only picker option that depends on the platform; the others
            // are fixed or localised.
            string _OnStoreSearch = "Apple Store Search";
            if (Device.RuntimePlatform == "Android")
                _OnStoreSearch = "Google Play";

            HeardAboutChgPicker.ItemsSource = new System.Collections.Generic.List<string> { "Eurosport", Challenger.Resources.AppResources.OnFacebook, Challenger.Resources.AppResources.OnInstagram, Challenger.Resources.AppResources.AFriend, _OnStoreSearch, Challenger.Resources.AppResources.Others };

            // The asterisks are appended at run time to flag exactly the fields that
            // ButtonNext_Clicked requires.
            PasswordLabel.Text += "*";
            PasswordConfirmLabel.Text += "*";
            EmailLabel.Text += "*";
            UsernameLabel.Text += "*";
            CountryLabel.Text += "*";
            FirstNameLabel.Text += "*";
            LastNameLabel.Text += "*";
            HeardAboutChgLabel.Text += "*";

            // The prefill needs both the flag and a user; with only the flag set, the password
            // boxes stay visible but are still not required.
            if (socialLogin && socialUser != null)
            {
                PasswordTextBox.IsVisible = false;
                ConfirmPasswordTextBox.IsVisible = false;

                PasswordLabel.IsVisible = false;
                PasswordConfirmLabel.IsVisible = false;

                NickNameTextBox.Text = socialUser.Email.Remove(socialUser.Email.IndexOf('@'), socialUser.Email.Length - socialUser.Email.IndexOf('@'));
                EmailTextBox.Text = socialUser.Email;
                FirstNameTextBox.Text = socialUser.Name;
                LastNameTextBox.Text = socialUser.FamilyName;
            }
        }

        private void ButtonNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Password and confirmation are required only without a social login; a picker
                // counts as empty while its SelectedIndex is -1.
                if (string.IsNullOrEmpty(NickNameTextBox.Text) || (string.IsNullOrEmpty(PasswordTextBox.Text) && !_SocialLogin)
                    || (string.IsNullOrEmpty(ConfirmPasswordTextBox.Text) && !_SocialLogin) || string.IsNullOrEmpty(EmailTextBox.Text) || CountryPicker.SelectedIndex == -1 || string.IsNullOrEmpty(FirstNameTextBox.Text) || string.IsNullOrEmpty(LastNameTextBox.Text) || HeardAboutChgPicker.SelectedIndex == -1)
                {
                    DisplayAlert("Error", "Please check your informations", "Ok");
                    return;
                }
                else
                {
                    EmailTextBox.Text = EmailTextBox.Text.Trim();
                    // The address is trimmed and written back before matching, so surrounding
                    // spaces don't fail the pattern; the match runs on the lower-cased text.
                    Regex mailPattern = new Regex(@"^[-+.'\w]+@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
                    if (!mailPattern.IsMatch(EmailTextBox.Text.ToLower()))
                    {
                        DisplayAlert("Error", "Please check your email address", "Ok");
                        return;
                    }

                    // The nickname is trimmed before the availability check, so the stored
                    // nickname is the same one that was checked.
                    NickNameTextBox.Text = NickNameTextBox.Text.Trim();
                    if (DependencyService.Get<IService>().NickExists(NickNameTextBox.Text))
                    {
                        DisplayAlert("Info", String.Format("{0}: {1}", Challenger.Resources.AppResources.UserNameAlreadyRegistered, NickNameTextBox.Text), "Ok");
                        return;
                    }

                    // For a social login the hidden password boxes are never filled on this page,
                    // so this comparison passes.
                    if (PasswordTextBox.Text != ConfirmPasswordTextBox.Text)
                    {
                        DisplayAlert("Error", "Your password and confirmation password do not match.", "Ok");
                        return;
                    }

                    if (DependencyService.Get<IService>().MailExists(EmailTextBox.Text))
                    {
                        DisplayAlert("Info", String.Format("{0}: {1}", Challenger.Resources.AppResources.EmailAlreadyRegistered, EmailTextBox.Text), "Ok");
                        return;
                    }

                    // The email is stored lower-cased and the chosen country goes into City. The
                    // password is still plain text here; the next page hashes it unless the login
                    // is social.
                    var registration = new Registration
                    {
                        FirstName = FirstNameTextBox.Text,
                        LastName = LastNameTextBox.Text,
                        Nickname = NickNameTextBox.Text,
                        Password = PasswordTextBox.Text,
                        Email = EmailTextBox.Text.ToLower(),
                        City = CountryPicker.SelectedItem.ToString(),
                        Info = HeardAboutChgPicker.SelectedItem.ToString()
                    };

                    // The social-login state travels with the registration because the next page
                    // uses it to decide whether to store a password hash.
                    var nextPage = new OptionalFieldsPage(registration, _SocialLogin, _SocialUser);
                    Navigation.PushAsync(nextPage);
                }

            }
            catch (Exception ex)
            {
                // Any failure is wrapped here, including one from the service calls, keeping only
                // its message and the handler name.
                throw new Exception(String.Format("Error in ButtonNext_Clicked => {0}", ex.Message));
            }
        }
    }
}
