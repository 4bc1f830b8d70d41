/*
 * Builds a one-page sign-up form, copies what the user enters into private fields through event
 * handlers, then checks those values and creates and logs in the new user. The constructor builds
 * only the page shell; on first appearance doWizard adds label-and-control rows to _SL, and
 * TextChanged, Completed, picker, date and toggle-button handlers keep fields such as _FirstName,
 * _Weight, _Bike and _Gender current. The Next button calls doRegistration, which runs its checks
 * in a fixed order, saves a Registration, marks the user as logged in, stores the preferred
 * activity and opens ActivitySelection. In social-login mode the password rows are left out and
 * the form is prefilled from the GoogleUser passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using System.Xml.Serialization;
using System.IO;

namespace Challenger
{
	public partial class RegistrationPage : ContentPage
	{
		/// <summary>
		/// Counter used by Control_Completed as an index into _Controls to pick which entry gets
		/// focus next; it counts completions, not the position of the entry just completed.
		/// </summary>
		int _Step;
		int _TotalSteps;
		/// <summary>
		/// _SL holds every generated row, and _SV wraps it so a form taller than the screen can
		/// scroll.
		/// </summary>
		StackLayout _SL;
		ScrollView _SV;

		/// <summary>
		/// The value fields below are written only by the input handlers and fillFields, and are
		/// read by checkMandatoryFields and doRegistration.
		/// </summary>
		string _FirstName;
		string _LastName;
		string _Gender;
		string _City;
		string _Email;
		string _Password;
		string _CPassword;
		string _Nickname;
		string _Info;
		/// <summary>
		/// DateTime.MinValue means that no birth date has been chosen yet; checkMandatoryFields
		/// rejects it.
		/// </summary>
		DateTime _DateOfBirth;
		/// <summary>
		/// Set by the two activity toggle buttons; at least one must be true to register.
		/// </summary>
		bool _Bike;
		bool _Race;
		double _Weight;
		/// <summary>
		/// Kept as fields so the gender handler and fillFields can change the image of the other
		/// button, not just the one clicked.
		/// </summary>
		Button _BtnMale;
		Button _BtnFemale;
        /// <summary>
        /// Holds only the CustomEntry text boxes, in creation order; pickers, the date picker and
        /// the toggle buttons never go in here.
        /// </summary>
        List<CustomEntry> _Controls;

        /// <summary>
        /// When true, the password rows are not created, password checks are skipped, an empty
        /// string is stored in place of a hash, and _GUser is used to prefill fields.
        /// </summary>
        bool _SocialLogin = false;
        GoogleUser _GUser;

        /// <summary>
        /// gUser must be non-null whenever socialLogin is true, because fillFields reads it without
        /// a null check.
        /// </summary>
        public RegistrationPage(bool socialLogin = false, GoogleUser gUser = null)
        {
            InitializeComponent();
            SettingsHelper.CurrentWindowName = "RegistrationPage";
            DeviceHelper.ManageOrientationForCurrentPage();
            _SocialLogin = socialLogin;
            _GUser = gUser;
            // Start from the no-date sentinel so the date stays required until the picker reports
            // a choice.
            _DateOfBirth = DateTime.MinValue;

            _Step = 0;
            _TotalSteps = 10;
            _Controls = new List<CustomEntry>();
            // The form rows are added later, when the page appears, not here.
            _SL = new StackLayout { VerticalOptions = LayoutOptions.Center };
            _SV = new ScrollView { Content = _SL };

            StackLayout mainLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand};
            // The header grid goes above the scroll view, so only the form scrolls.
            mainLayout.Children.Add(LayoutHelper.GetHeaderGrid(LayoutHelper.GetIcon("menuIcon.png", 0), 39));
            mainLayout.Children.Add(_SV);
          
            BackgroundColor = Color.Black;
            Content = mainLayout;
            Appearing += Handle_Appearing;
        }

		#region Main
        /// <summary>
        /// Builds the form only while _SL is still empty; Appearing fires again when the user comes
        /// back from a pushed page, and a rebuild would add a second set of rows and add the
        /// entries to _Controls again.
        /// </summary>
        private void Handle_Appearing(object sender, EventArgs e)
        {
            if (_SL.Children.Count == 0)
                doWizard(_Step);
            // Sets the existing layout back as the scroll content, so values already typed stay in
            // place.
            _SV.Content = _SL;
        }

		/// <summary>
		/// Gestisce il wizard di inserimento presell'utente nella app
		/// </summary>
		private void doWizard(int step)
		{
			try
			{
                showEntryControl(Challenger.Resources.AppResources.FirstName + "*", "FirstName", false, null);
                showEntryControl(Challenger.Resources.AppResources.FamilyName + "*", "LastName", false, null);
                ShowRadioControl(Challenger.Resources.AppResources.Gender, "Gender");
                ShowDatePickerControl(Challenger.Resources.AppResources.Birthdate + "*", "DateOfBirth");
                showEntryControl(Challenger.Resources.AppResources.Weight + "(Kg)*", "Weight", false, null);
                showComboControl(Challenger.Resources.AppResources.Country + "*", "City", false, null);
                

                showInfoComboControl(Challenger.Resources.AppResources.InfoDescr + "*", "Info");
                ShowCheckboxControl(Challenger.Resources.AppResources.PreferredActivity + "*", "Activity");
                showEntryControl("Email*", "Email", false, Keyboard.Email);
                showEntryControl(Challenger.Resources.AppResources.Username + "*", "Nickname", false, null);

                // Password rows exist only for a normal sign-up; a social login has no local
                // password.
                if (!_SocialLogin)
                {
                    showEntryControl("Password*", "Password", true, null);
                    showEntryControl(Challenger.Resources.AppResources.Confirm + " Password*", "ConfirmPassword", true, null);
                }

                if (_SocialLogin)
				{
					// Must run after the rows above exist, because it writes into the entries in
					// _Controls and into _BtnMale and _BtnFemale created by ShowRadioControl.
					fillFields();
				}

				// Added last so it sits under all fields; clicking it runs the full registration
				// via BtnDone_Clicked.
				Button btnOK = new Button();
				btnOK.HorizontalOptions = LayoutOptions.FillAndExpand;
				btnOK.VerticalOptions = LayoutOptions.End;
				btnOK.Text = "Next";
				btnOK.TextColor = Color.White;
				btnOK.FontAttributes = FontAttributes.Bold;
                btnOK.BackgroundColor = Color.FromRgb(255, 0, 1);
				btnOK.Clicked += BtnDone_Clicked;
				_SL.Children.Add(btnOK);
			}
			catch (Exception ex)
			{
				// The rethrown message is prefixed with the method name; only the message of the
				// inner exception is kept.
				throw new Exception(string.Format("Error in 'doWizard()':{0}", ex.Message));
			}
		}

        /// <summary>
		/// Riempe i campi con le info prese da google plus
		/// </summary>
		private void fillFields()
		{
			try
			{
                foreach (CustomEntry ctrl in _Controls)
                {
					// Setting Text raises the entry's TextChanged event, so Text_Changed copies
					// these values into _FirstName, _LastName and _Email just as if the user had
					// typed them.
					switch (ctrl.Name)
					{
						case "FirstName":
                            ctrl.Text = _GUser.Name;
							break;
						case "LastName":
                            ctrl.Text = _GUser.FamilyName;
							break;
						case "Email":
                            ctrl.Text = _GUser.Email;
							break;
						case "DateOfBirth":
							if (!string.IsNullOrEmpty(_GUser.Birthday))
							{
                                ctrl.Text = _GUser.Birthday;
                                // DateTime.Parse uses the current culture and throws on text it
                                // cannot read; that exception is wrapped below and reaches the
                                // caller.
                                _DateOfBirth = DateTime.Parse(_GUser.Birthday);
							}
							break;
					}
				}

				//gender
				if (_GUser.Gender == "male")
				{
					_BtnMale.Image = "radioChecked.png";
					_BtnFemale.Image = "radioUnchecked.png";
					_Gender = "Male";
				}
				else if (_GUser.Gender == "female")
				{
					_BtnFemale.Image = "radioChecked.png";
					_BtnMale.Image = "radioUnchecked.png";
					_Gender = "Female";
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'fillFields()':{0}", ex.Message));
			}
		}

        /// <summary>
        /// Registra l'utente nel Db
        /// </summary>
        private void doRegistration()
        {
            // Checks run in this order and each failure shows an alert and returns before anything
            // is saved: network, required fields, email not taken, nickname not taken, then
            // password match.
            try
            {
                if (!ConnectionHelper.NetworkIsAvailable())
                {
                    DisplayAlert(Challenger.Resources.AppResources.NetworkNotAvailableTitle, Challenger.Resources.AppResources.NetworkNotAvailable, "OK");
                    return;
                }

                if (!checkMandatoryFields())
                {
                    DisplayAlert(Challenger.Resources.AppResources.RequiredFieldsTitle, Challenger.Resources.AppResources.RequiredFieldsGeneral, "OK");
                    return;
                }

                if (!checkEmail())
                {
                    DisplayAlert(Challenger.Resources.AppResources.ErrorTitle, Challenger.Resources.AppResources.MailExists, "OK");
                    return;
                }

                if (!checkNick())
                {
                    DisplayAlert(Challenger.Resources.AppResources.ErrorTitle, Challenger.Resources.AppResources.NickExists, "OK");
                    return;
                }

                // Password matching applies only to normal sign-ups, since social logins have no
                // password fields.
                if (!_SocialLogin && !checkPassword())
                {
                    DisplayAlert(Challenger.Resources.AppResources.ErrorTitle, Challenger.Resources.AppResources.PasswordMatch, "OK");
                    return;
                }

                Registration registration = new Registration();
                registration.FirstName = _FirstName;
                registration.LastName = _LastName;
                registration.City = _City;
                registration.Info = _Info;
                registration.Weight = _Weight;
                registration.Gender = _Gender;
                // Stored as day/month/year with the invariant culture, so 5 March 1990 becomes
                // "05/03/1990" on any device language.
                registration.DateOfBirth = _DateOfBirth.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                // Builds Activity from the two toggles: bike only gives "Bike", running only gives
                // "Race", both give "Bike;Race".
                if (_Bike)
                    registration.Activity = "Bike";
                if (_Race)
                {
                    if (string.IsNullOrEmpty(registration.Activity))
                        registration.Activity = "Race";
                    else
                        registration.Activity = string.Format("{0};Race", registration.Activity);
                }
                registration.Email = _Email;
                if (!_SocialLogin)
                    registration.Password = _Password;
                registration.Nickname = _Nickname;
                // Every new account starts on the Trial license at level 0.
                registration.License = License.Trial.ToString();
                registration.Level = 0;

                //registration completed

                if (!_SocialLogin)
                    DatabaseHelper.CreateOrUpdateUser(registration, _Email, DatabaseHelper.MD5Hash(_Password));
                else
                    DatabaseHelper.CreateOrUpdateUser(registration, _Email, string.Empty);
                
                // The new user's id is read back after the save and stored as the logged-in user,
                // so the user is signed in without a separate login step.
                long userid = DatabaseHelper.GetLoggedUserId();
                //login
                SettingsHelper.IsLogged = true;
				SettingsHelper.LoggedUserId = userid;

                var settings = new Dictionary<string, string>();
                // Running takes precedence: with both activities selected the ActivityType setting
                // is Running, and with neither selected no entry is added.
                if (_Race)
                    settings.Add("ActivityType", Challenger.Resources.AppResources.Running);
                else if (_Bike)
                    settings.Add("ActivityType", Challenger.Resources.AppResources.Biking);

                DatabaseHelper.SaveSettings(settings);

                ActivitySelection activitySelector = new ActivitySelection(false, null, null, null, true);
                NavigationPage.SetHasNavigationBar(activitySelector, false);
                // PushAsync is not awaited, so the login log below is written as soon as
                // navigation starts.
                Navigation.PushAsync(activitySelector);

                DatabaseHelper.AddLoginLog(userid);
			}
			catch (Exception ex)
			{
				// Catches everything here, including the wrapped exceptions from checkEmail and
				// checkNick, so a failed registration is logged and shown instead of leaving the
				// click handler.
				LogHelper.WriteLog(string.Format("Error in 'doRegistration()':{0}", ex.Message));
				DisplayAlert(Challenger.Resources.AppResources.ErrorTitle, ex.Message, "OK");
			}
		}

		/// <summary>
		/// Verifica validità password
		/// </summary>
		/// <returns>false,se non vi è corrispondenza</returns>
		private bool checkPassword()
		{
			try
			{
				bool retValue = true;
				if (_Password != _CPassword)
					retValue = false;
				return retValue;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Verifica validità email
		/// </summary>
		/// <returns>false, se esiste già</returns>
		private bool checkEmail()
		{
			try
			{
				bool retValue = true;
				// Service failures are not treated as "email taken" but rethrown wrapped, so
				// doRegistration shows the error message.
				if (DependencyService.Get<IService>().MailExists(_Email))
					retValue = false;
				return retValue;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'checkEmail()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Verifica Nickname
		/// </summary>
		/// <returns>false, se esiste già</returns>
		private bool checkNick()
		{
			try
			{
				bool retValue = true;
				if (DependencyService.Get<IService>().NickExists(_Nickname))
					retValue = false;
				return retValue;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'checkNick()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Verifica la compilazione dei campi obbligatori
		/// </summary>
		private bool checkMandatoryFields()
		{
			try
			{
				bool retValue = true;
                if (string.IsNullOrWhiteSpace(_FirstName) || string.IsNullOrWhiteSpace(_LastName) || string.IsNullOrWhiteSpace(_Email) ||
                    string.IsNullOrWhiteSpace(_Nickname) || string.IsNullOrEmpty(_City) ||
                    string.IsNullOrEmpty(_Info) || _Weight <= 0 || (!_Bike && !_Race) || _DateOfBirth == DateTime.MinValue ||
                    ((string.IsNullOrWhiteSpace(_Password) && !_SocialLogin) || (string.IsNullOrWhiteSpace(_CPassword) && !_SocialLogin)))
                {
                    retValue = false;
                }                
				return retValue;
			}
			catch (Exception)
			{
				// Any exception while checking counts as "fields missing" rather than an error.
				return false;
			}
		}
		#endregion
		#region Controls methods
		/// <summary>
		/// Mostra i controlli per seleziona il tipo di bici e le discipline dell'atleta
		/// </summary>
		/// <param name="message"></param>
		/// <param name="controlName"></param>
		private void ShowCheckboxControl(string message, string controlName)
		{
			try
			{
                Label lblDescription = LayoutHelper.CreateLabel(message, 300, Color.White);

                Button btnBike = new Button {
                    Image = "checkbox_Unchecked.png", 
                    HorizontalOptions = LayoutOptions.Center, 
                    VerticalOptions = LayoutOptions.Center, 
                    WidthRequest = 300,
                    Text = Challenger.Resources.AppResources.Biking,
                    BackgroundColor = Color.FromRgb(33, 32, 32),
                    TextColor = Color.FromRgb(161, 161, 161)

                };
                btnBike.Clicked += BtnBike_Clicked;

                Button btnRun = new Button {
                    Image = "checkbox_Unchecked.png", 
                    HorizontalOptions = LayoutOptions.Center, 
                    VerticalOptions = LayoutOptions.Center, 
                    WidthRequest = 300,
                    Text = Challenger.Resources.AppResources.Running,
                    BackgroundColor = Color.FromRgb(33, 32, 32),
                    TextColor = Color.FromRgb(161, 161, 161)
                };
                btnRun.Clicked += BtnBike_Clicked;

				Button btnNext = new Button { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, WidthRequest = 300 };
				btnNext.Text = "Next";
				btnNext.Clicked += BtnDone_Clicked;

				_SL.Children.Add(lblDescription);
				_SL.Children.Add(btnBike);
				_SL.Children.Add(btnRun);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'ShowCheckboxControl()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Termina il wizard dei dati anagrafici e scrive nel DB i dati
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnDone_Clicked(object sender, EventArgs e)
		{
			try
			{
				doRegistration();
			}
			catch (Exception ex)
			{
				DisplayAlert(Challenger.Resources.AppResources.ErrorTitle, ex.Message, "OK");
			}
		}

		/// <summary>
		/// The checked state is stored only in the image file name: a name containing "Unchecked"
		/// means off, so each click flips the image and the matching flag together.
		/// </summary>
		private void BtnBike_Clicked(object sender, EventArgs e)
		{
			try
			{
				Button btn = sender as Button;
                if (btn == null)
                    return;
                
				// Any button whose text does not contain the Running text is treated as the bike
				// button.
				if (btn.Text.Contains(Challenger.Resources.AppResources.Running))
				{
                    if (btn.Image.File.Contains("Unchecked"))
					{
						_Race = true;
						btn.Image = "checkbox_Checked.png";
					}
					else
					{
						_Race = false;
						btn.Image = "checkbox_Unchecked.png";
					}
				}
                else
				{
                    if (btn.Image.File.Contains("Unchecked"))
					{
						_Bike = true;
						btn.Image = "checkbox_Checked.png";
					}
					else
					{
						_Bike = false;
						btn.Image = "checkbox_Unchecked.png";
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'BtnBike_Clicked()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// _DateOfBirth changes only when the picker raises DateSelected; the date the picker shows
		/// at first is not copied into the field.
		/// </summary>
		private void ShowDatePickerControl(string message, string controlName)
		{
			try
			{
                Label lbl = LayoutHelper.CreateLabel(message, 300, Color.White);


                DatePicker dt = new DatePicker { HorizontalOptions = LayoutOptions.Center, 
                    VerticalOptions = LayoutOptions.Center, 
                    WidthRequest = 300,
                    BackgroundColor = Color.FromRgb(33, 32, 32),
                    TextColor = Color.FromRgb(161, 161, 161)
                };
				dt.DateSelected += Dt_DateSelected;

				Button btnNext = new Button { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, WidthRequest = 300 };
				btnNext.Text = "Next";
				btnNext.Clicked += BtnDone_Clicked;

				_SL.Children.Add(lbl);
				_SL.Children.Add(dt);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'ShowDatePickerControl()':{0}", ex.Message));
			}
		}

		private void Dt_DateSelected(object sender, DateChangedEventArgs e)
		{
			try
			{
                _DateOfBirth = e.NewDate;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'Dt_DateSelected()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Starts with both buttons unchecked, so _Gender stays null until a click or fillFields
		/// sets it.
		/// </summary>
		private void ShowRadioControl(string message, string controlName)
		{
			try
			{
                Label lblDescription = LayoutHelper.CreateLabel(message, 300, Color.White);

                _BtnMale = new Button {
                    Image = "radioUnchecked.png", 
                    HorizontalOptions = LayoutOptions.Center, 
                    VerticalOptions = LayoutOptions.Center, 
                    WidthRequest = 300,
                    Text = Challenger.Resources.AppResources.Male + "   ",
                    BackgroundColor = Color.FromRgb(33, 32, 32),
                    TextColor = Color.FromRgb(161, 161, 161)
                };
                _BtnMale.Clicked += BtnMale_Clicked;

                _BtnFemale = new Button {
                    Image = "radioUnchecked.png", 
                    HorizontalOptions = LayoutOptions.Center, 
                    VerticalOptions = LayoutOptions.Center, 
                    WidthRequest = 300,
                    Text = Challenger.Resources.AppResources.Female,
                    BackgroundColor = Color.FromRgb(33, 32, 32),
                    TextColor = Color.FromRgb(161, 161, 161)
                };
                _BtnFemale.Clicked += BtnMale_Clicked;

				_SL.Children.Add(lblDescription);
				_SL.Children.Add(_BtnMale);
				_SL.Children.Add(_BtnFemale);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'ShowRadioControl()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Works as a two-button radio group: the clicked button is found by whether its text
		/// contains the Female text, and clicking a checked button moves the selection to the other
		/// one. For example, with Female checked, clicking Female checks Male and sets _Gender to
		/// "Male".
		/// </summary>
		private void BtnMale_Clicked(object sender, EventArgs e)
		{
			try
			{
				Button btn = sender as Button;
                if (btn == null)
                    return;
                
				// The Male button text does not contain the Female text, so only the female button
				// takes this branch.
				if (btn.Text.Contains(Challenger.Resources.AppResources.Female))
				{
                    if (btn.Image.File.Contains("Unchecked"))
					{
						_Gender = "Female";
                        btn.Image = "radioChecked.png";
						_BtnMale.Image = "radioUnchecked.png";
					}
					else
					{
						_Gender = "Male";
                        btn.Image = "radioUnchecked.png";
						_BtnMale.Image = "radioChecked.png";
					}
				}
                else
				{
                    if (btn.Image.File.Contains("Unchecked"))
					{
                        _Gender = "Male";
                        btn.Image = "radioChecked.png";
						_BtnFemale.Image = "radioUnchecked.png";
					}
					else
					{
                        _Gender = "Female";
                        btn.Image = "radioUnchecked.png";
						_BtnFemale.Image = "radioChecked.png";
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'BtnMale_Clicked()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Mesotra il controllo di inserimento del dato.
		/// </summary>
		/// <param name="message">label del dato</param>
		/// <param name="controlName">nome del controllo</param>
		/// <param name="isPassword">se password, non mostra il testo</param>
		/// <param name="keyboardType">tipo di tastiera ( numerico, email ecc.)</param>
		private void showEntryControl(string message, string controlName, bool isPassword, Keyboard keyboardType)
		{
			try
			{
				if (keyboardType == null)
					keyboardType = Keyboard.Default;
                
                Label lblDescription = LayoutHelper.CreateLabel(message, 300, Color.White);

                CustomEntry txt = new CustomEntry() { Name = controlName, 
                    HorizontalOptions = LayoutOptions.Center, 
                    VerticalOptions = LayoutOptions.Center, 
                    WidthRequest = 300,
                    IsPassword = isPassword,
                    Keyboard = keyboardType,
                    BackgroundColor = Color.FromRgb(33, 32, 32),
                    TextColor = Color.FromRgb(161, 161, 161)
                };
				// Completed drives validation and moving focus on, while TextChanged keeps the
				// backing field in step with every keystroke; both look the entry up by Name.
				txt.Completed += Control_Completed;
                txt.TextChanged += Text_Changed;
                
            	_SL.Children.Add(lblDescription);
				_SL.Children.Add(txt);

				// Only the first-name box asks for focus when created, so typing starts at the top
				// of the form.
				if (controlName == "FirstName")
				{
                    txt.Focus();
				}
                // Appending here is what sets the entry's index for the _Step focus chain.
                _Controls.Add(txt);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'showEntryControl()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Mesotra il controllo di inserimento del dato.
		/// </summary>
		/// <param name="message">label del dato</param>
		/// <param name="controlName">nome del controllo</param>
		/// <param name="isPassword">se password, non mostra il testo</param>
		/// <param name="keyboardType">tipo di tastiera ( numerico, email ecc.)</param>
		private void showComboControl(string message, string controlName, bool isPassword, Keyboard keyboardType)
		{
			try
			{
				if (keyboardType == null)
					keyboardType = Keyboard.Default;

                Label lblDescription = LayoutHelper.CreateLabel(message, 300, Color.White);

                CustomPicker txt = new CustomPicker()
                {
                    Name = controlName,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 300,
                    BackgroundColor = Color.FromRgb(33, 32, 32),
                    TextColor = Color.FromRgb(161, 161, 161)
                };

                var list = new List<string>();

                // Uses the English country list unless the resource culture name contains "it", in
                // which case SettingsHelper.Countries is used.
                var countries = SettingsHelper.CountriesEN;
                if (Challenger.Resources.AppResources.Culture.Name.ToLower().Contains("it"))
                    countries = SettingsHelper.Countries;
                
                foreach (string c in countries)
                {
                    var country = "";

                    if (!string.IsNullOrEmpty(c))
                    {
                        // Keeps the text after the first '-', trimmed: "XX - Name" becomes "Name".
                        // An entry with no '-' is kept whole, since IndexOf gives -1 and Substring
                        // starts at 0.
                        country = c.Substring(c.IndexOf('-') + 1).Trim();
                        list.Add(country);
                    }
                }
                list.Sort();

                // A blank first item, with the sorted names after it; choosing the blank sets
                // _City to "", which the required-field check rejects.
                txt.Items.Add("");
                foreach (string x in list)
                {
                    txt.Items.Add(x);
                }

				txt.SelectedIndexChanged += CityComboChanged;

				_SL.Children.Add(lblDescription);
				_SL.Children.Add(txt);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'showComboControl()':{0}", ex.Message));
			}

		}

		/// <summary>
		/// Mesotra il controllo di inserimento del dato.
		/// </summary>
		/// <param name="message">label del dato</param>
		/// <param name="controlName">nome del controllo</param>
		private void showInfoComboControl(string message, string controlName)
		{
			try
			{
                Label lblDescription = LayoutHelper.CreateLabel(message, 300, Color.White);

                CustomPicker txt = new CustomPicker()
				{
					Name = controlName,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 300,
                    BackgroundColor = Color.FromRgb(33, 32, 32),
                    TextColor = Color.FromRgb(161, 161, 161)
                };

                // The picker is passed by ref and filled by LayoutHelper, so the choices come from
                // there.
                LayoutHelper.SetInfoPickerItems(ref txt);

				txt.SelectedIndexChanged += InfoComboChanged;

				_SL.Children.Add(lblDescription);
				_SL.Children.Add(txt);

                // The handler is subscribed before this preselection, so if that item is in the
                // list InfoComboChanged runs and _Info starts filled.
                txt.SelectedItem = Challenger.Resources.AppResources.OnFacebook;
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'showComboControl()':{0}", ex.Message));
			}

		}

        /// <summary>
        /// A missing picker or selection clears _Info, which checkMandatoryFields then treats as
        /// missing.
        /// </summary>
        private void InfoComboChanged(object sender, EventArgs e)
        {
            CustomPicker picker = sender as CustomPicker;
            if (picker == null || picker.SelectedItem == null)
            {
                _Info = "";
                return;
            }
            
            _Info = picker.SelectedItem.ToString();
        }

		private void CityComboChanged(object sender, EventArgs e)
		{
			CustomPicker picker = sender as CustomPicker;
            if (picker == null || picker.SelectedItem == null)
            {
                _City = "";
                return;
            }

            _City = picker.SelectedItem.ToString();
		}

		/// <summary>
		/// Copies every keystroke into the field named by the entry's Name. Exceptions are only
		/// logged, so a typing error never reaches the user.
		/// </summary>
		private void Text_Changed(object sender, EventArgs e)
		{
			try
			{
                CustomEntry textBox = sender as CustomEntry;
                if (textBox == null)
                    return;
                string name = textBox.Name;
				switch (name)
				{
					case "FirstName":
                        _FirstName = textBox.Text;
						break;
					case "LastName":
                        _LastName = textBox.Text;
						break;
					case "City":
                        _City = textBox.Text;
						break;
					case "Email":
						// Whitespace is removed and written back, so the box always shows the same
						// stripped value that is checked and saved.
						_Email = LayoutHelper.RemoveWhiteSpaces(textBox.Text);
                        textBox.Text = _Email;
						break;
					case "Password":
						_Password = textBox.Text;
						break;
					case "ConfirmPassword":
						_CPassword = textBox.Text;
						break;
					case "Nickname":
						_Nickname = LayoutHelper.RemoveWhiteSpaces(textBox.Text);
                        textBox.Text = _Nickname;
						break;
					case "Weight":
						double p = 0;
						// Text that does not parse as a double, such as a half-typed value, leaves
						// the last good _Weight in place; parsing follows the current culture.
						if (double.TryParse(textBox.Text, out p))
						{
							_Weight = p;
						}
						break;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'Text_Changed()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Runs when the user presses return in an entry. An empty box neither changes the stored
		/// value nor moves focus.
		/// </summary>
		private void Control_Completed(object sender, EventArgs e)
		{
			try
			{
                CustomEntry textBox = sender as CustomEntry;
				if (string.IsNullOrEmpty(textBox.Text)) 
				    return;
				
                bool passwordNotMatch = false;
                bool mailAlreadyExists = false;
                bool nickAlreadyExists = false;
				switch (textBox.Name)
				{
					case "FirstName":
                        _FirstName = textBox.Text;
						break;
					case "LastName":
                        _LastName = textBox.Text;
						break;
					case "City":
                        _City = textBox.Text;
						break;
					case "Email":
						_Email = textBox.Text;
						// No network counts as a failed check, so focus stays on this entry rather
						// than moving on.
						if (!ConnectionHelper.NetworkIsAvailable())
						{
							mailAlreadyExists = true;
                            DisplayAlert("Network not Available", Challenger.Resources.AppResources.ResourceManager.GetString("NetworkNotAvailable"), "OK");
							                     
						}
					    else if (DependencyService.Get<IService>().MailExists(_Email))
						{
							mailAlreadyExists = true;
							DisplayAlert("Error", Challenger.Resources.AppResources.MailExists, "OK");					
						}
						break;
					case "Password":
						_Password = textBox.Text;
						break;
					case "ConfirmPassword":
						_CPassword = textBox.Text;
						// A mismatch clears the confirmation box and shows an alert here, without
						// waiting for the final registration.
						if (textBox.Text != _Password)
						{
                            passwordNotMatch = true;
							textBox.Text = "";
                            DisplayAlert("Error", Challenger.Resources.AppResources.PasswordMatch, "OK");
						}
						break;
					case "Nickname":
						_Nickname = textBox.Text;
						if (!ConnectionHelper.NetworkIsAvailable())
						{
							nickAlreadyExists = true;
							DisplayAlert("Network not Available", Challenger.Resources.AppResources.ResourceManager.GetString("NetworkNotAvailable"), "OK");                    
						}
						else if (DependencyService.Get<IService>().NickExists(_Nickname))
						{
							nickAlreadyExists = true;
							DisplayAlert("Error", Challenger.Resources.AppResources.NickExists, "OK");
						}
						break;
				}

				//avanza wizard
                if (!passwordNotMatch && !mailAlreadyExists && !nickAlreadyExists)
                    _Step++;
                else if (passwordNotMatch)
                    _Step--;

				// Once _Step reaches the number of entries (7 with password rows, 5 without), no
				// entry gets focus and the user goes on to the pickers and the Next button.
				if (_Step < _Controls.Count && _Controls[_Step] != null)
                    _Controls[_Step].Focus();
                
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'Control_Completed()':{0}", ex.Message));
			}
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Nasconde tutti i controlli presenti nello stacklayout
		/// </summary>
		private void hideAll()
		{
			try
			{
				_SL.Children.Clear();
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in 'hideAll()':{0}", ex.Message));
			}
		}
		#endregion
	}
}
