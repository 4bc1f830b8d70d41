/*
 * Builds the login screen in code and signs a user in with email and password or through Google or
 * Facebook, then opens ActivitySelection. Credentials are checked against the local database
 * first. Only when no local user matches and a network is available is the remote IService asked,
 * and a successful answer is cached locally. Every social path sets the shared _SocialLogin flag,
 * which lets login() skip the password check. A social user the server does not know is sent to
 * registration with the provider's profile. The Facebook token arrives through
 * App.PostSuccessFacebookAction, which the constructor assigns.
 */
using System;
using System.Collections.Generic;
using Xamarin.Auth;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Challenger.Resources;

namespace Challenger
{
    public partial class LoginPage : ContentPage
    {
        Entry username, pwd;
        Button _ShowPwd;
        /// <summary>
        /// Every social path sets this to true and Login_Clicked resets it. login() and the
        /// database and service lookups read it to decide whether a password is needed.
        /// </summary>
        bool _SocialLogin = false;
        /// <summary>
        /// Used only by the Google flow: loaded before sign-in and written back to the store after
        /// success.
        /// </summary>
        Account account;
        AccountStore store;

        public LoginPage()
        {
            try
            {
                InitializeComponent();

                // A token received here is wrapped in a fresh Account and goes through the same
                // profile fetch and login as the other social paths.
                App.PostSuccessFacebookAction = (token) =>
                {
                    _SocialLogin = true;
                    Account acct = new Account();
                    acct.Properties.Add("access_token", token);
                    getFbResponse(token, acct);
                };
                SettingsHelper.CurrentWindowName = "LoginPage";
                DeviceHelper.ManageOrientationForCurrentPage();

                _SocialLogin = false;

                // Prefilled with the last address used to log in, so a returning user only types
                // the password.
                username = new Entry
                {
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 300,
                    Placeholder = "E-Mail",
                    Keyboard = Keyboard.Email,
                    Text = DatabaseHelper.GetLastLoginMail(),
                    BackgroundColor = Color.FromRgb(33, 32, 32),
                    TextColor = Color.FromRgb(161, 161, 161)
                };
                // Lowercases whatever is typed, so lookups always use lowercase addresses.
                username.TextChanged += Username_TextChanged;

                pwd = new Entry
                {
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 300,
                    Placeholder = "Password",
                    IsPassword = true,
                    Text = "",
                    BackgroundColor = Color.FromRgb(33, 32, 32),
                    TextColor = Color.FromRgb(161, 161, 161)
                };

                _ShowPwd = new Button
                {
                    Text = AppResources.ShowPassword,
                    TextColor = Color.White
                };

                _ShowPwd.Clicked += ShowPsw_Clicked;

                Button _RegisterBtn = new Button
                {
                    Text = AppResources.BtnNotRegistered,
                    TextColor = Color.White
                };
                _RegisterBtn.Clicked += Register_Clicked;

                Button _RecoveryPwdBtn = new Button
                {
                    Text = AppResources.BtnPasswordRecovery,
                    TextColor = Color.White
                };
                _RecoveryPwdBtn.Clicked += Recovery_Clicked;


                // No Clicked handler is attached here; the Facebook result comes back through
                // PostSuccessFacebookAction.
                var loginFbBtn = new FacebookLoginButton
                {
                    Name = "Facebook",
                    Text = AppResources.LoginFb,
                    TextColor = Color.White
                };

                var fillBox = new BoxView
                {
                    BackgroundColor = Color.Black,
                    Color = Color.Black,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // The Name "Login" picks the password branch in the switch in Login_Clicked.
                var loginBtn = new CustomButton
                {
                    Name = "Login",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Text = AppResources.Login,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.FromRgb(255, 0, 1)
                };
                loginBtn.Clicked += Login_Clicked;

                // Children stack from top to bottom. fillBox expands to take the spare height,
                // which pushes the login button to the bottom edge.
                StackLayout sl = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children = {
                        LayoutHelper.GetBox(500,LayoutHelper.GetHeaderHeight(),Color.White),
                        LayoutHelper.GetHeaderGrid(LayoutHelper.GetIcon("menuIcon.png"),39),
                        LayoutHelper.GetBox(500,10,Color.Black),
                        username,
                        LayoutHelper.GetBox(500,10,Color.Black),
                        pwd,
                        loginFbBtn,
                        _ShowPwd,
                        _RegisterBtn,
                        _RecoveryPwdBtn,
                        fillBox,
                        loginBtn
                    }
                };

                BackgroundColor = Color.Black;
                Content = sl;
            }
            catch (Exception ex)
            {
                // Only the original message is kept, prefixed with the method name; the caught
                // exception is not attached as an inner exception.
                throw new Exception(String.Format("Error in 'LoginPage()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Asks the Graph API for the profile with the token and maps it into a GoogleUser. When
        /// the profile has no email, the id field becomes the login name. Gender and birthday are
        /// copied only when present. An empty or null token does nothing.
        /// </summary>
        private async void getFbResponse(String token, Account account)
        {
            if (!string.IsNullOrEmpty(token))
            {
                var req = new OAuth2Request("GET", new Uri("https://graph.facebook.com/me?fields=name,email,first_name,last_name,gender,birthday"), null, account);
                var response = await req.GetResponseAsync();
                var obj = JObject.Parse(response.GetResponseText());
                var social = new GoogleUser();
                social.Name = obj["first_name"].ToString();
                social.FamilyName = obj["last_name"].ToString();
                if (obj["email"] != null) { 
                    social.Email = obj["email"].ToString();
                }
                else
                {
                    social.Email = obj["id"].ToString();
                }
                if(obj["gender"] != null)
                {
                    social.Gender = obj["gender"].ToString();
                }
                if (obj["birthday"] != null)
                {
                    social.Birthday = obj["birthday"].ToString();
                }
                // login() reads the login name from this field, not from social.Email, so it must
                // be set before the call.
                username.Text = social.Email;

                login(social);
            }
        }

        private async void postWall(String token, Account _account)
        {
            if (!string.IsNullOrEmpty(token) && _account != null)
            {
                var req = new OAuth2Request("POST", new Uri("https://graph.facebook.com/v3.0/me/feed?message=Test"), null, _account);
                var response = await req.GetResponseAsync();
                var obj = JObject.Parse(response.GetResponseText());
            }
        }

        // Show entered password.
        void ShowPsw_Clicked(object sender, EventArgs e)
        {
            // The button label is compared with the resource text to pick the opposite label, so
            // the label always matches the masking state.
            pwd.IsPassword = !pwd.IsPassword;
            if (_ShowPwd.Text == AppResources.ShowPassword)
            {
                _ShowPwd.Text = AppResources.HidePassword;
            }
            else
            {
                _ShowPwd.Text = AppResources.ShowPassword;
            }
        }

        // Go to the password recovery page.
        void Recovery_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The recovery page needs the network. It is opened with the address already
                // typed.
                if (ConnectionHelper.NetworkIsAvailable())
                {
                    Navigation.PushAsync(new PasswordRecoveryPage(username.Text));
                }
                else
                {
                    DisplayAlert(AppResources.NetworkNotAvailableTitle, AppResources.NetworkNotAvailable, "OK");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'Recovery_Clicked()':{0}", ex.Message));
            }
        }


        /// <summary>
        /// The flag is reset first, so a button press always starts as a password login unless the
        /// "Facebook" branch sets it again. Senders that are not a CustomButton are ignored, and
        /// unknown names fall back to password login.
        /// </summary>
        void Login_Clicked(object sender, EventArgs e)
        {
            try
            {
                
                _SocialLogin = false;
                

                CustomButton button = sender as CustomButton;

                if (button == null)
                    return;

                switch (button.Name)
                {
                    case "Login":
                        {
                            login();
                            break;
                        }
                    case "LoginGoogle":
                        {
                            loginGoogle();
                            break;
                        }
                    case "Facebook":
                        {
                            _SocialLogin = true;
                            break;
                        }
                    default:
                        {
                            login();
                            break;
                        }
                }
                
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'Login_Clicked()':{0}", ex.Message));
            }
        }

        // Goto Google Authentication Page
		private void loginGoogle()
		{
			try
			{
                // Marks the attempt as social and loads the first stored account, which is saved
                // back after a successful sign-in.
                _SocialLogin = true;
                store = AccountStore.Create();
                account = getFirstAccount();

                string clientId = null;
                string redirectUri = null;

                // Only iOS and Android get a client id and redirect. On any other platform both
                // stay null, new Uri(null) throws, and the catch below wraps the error.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        clientId = SocialLoginHelper.iOSClientId;
                        redirectUri = SocialLoginHelper.iOSRedirectUrl;
                        break;

                    case Device.Android:
                        clientId = SocialLoginHelper.AndroidClientId;
                        redirectUri = SocialLoginHelper.AndroidRedirectUrl;
                        break;
                }

                // No client secret is passed, and the final true asks for the native login UI.
                var authenticator = new OAuth2Authenticator(
                    clientId,
                    null, // client secret
                    SocialLoginHelper.Scope, // scope
                    new Uri(SocialLoginHelper.AuthorizeUrl),
                    new Uri(redirectUri),
                    new Uri(SocialLoginHelper.AccessTokenUrl),
                    null, // no username needed
                    true); // use native ui

				// Both handlers detach themselves when either fires, so a reused authenticator
				// never runs them twice.
				authenticator.Completed += OnAuthCompleted;
				authenticator.Error += OnAuthError;

				// Kept in a static property so the authenticator stays reachable after this method
				// returns.
				SocialLoginHelper.Authenticator = authenticator;

				var presenter = new Xamarin.Auth.Presenters.OAuthLoginPresenter();
                presenter.Login(authenticator);


            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'loginGoogle()':{0}", ex.Message));
            }
        }

        async void loginFb()
        {
            try
            {
                _SocialLogin = true;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'loginFb()':{0}", ex.Message));
            }
            
        }

		void OnAuthErrorFb(object sender, AuthenticatorErrorEventArgs e)
		{
			try
			{
				OAuth2Authenticator authenticator = sender as OAuth2Authenticator;

				if (authenticator != null)
				{
					authenticator.Completed -= OnAuthCompletedFb;
					authenticator.Error -= OnAuthErrorFb;
				}

			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Error in 'OnAuthErrorFb()':{0}", ex.Message));
			}
		}

		async void OnAuthCompletedFb(object sender, AuthenticatorCompletedEventArgs e)
		{
			try
			{
				OAuth2Authenticator authenticator = sender as OAuth2Authenticator;
				if (authenticator != null)
				{
					authenticator.Completed -= OnAuthCompletedFb;
					authenticator.Error -= OnAuthErrorFb;
				}

				if (e.IsAuthenticated)
				{
					var req = new OAuth2Request("GET", new Uri("https://graph.facebook.com/me?fields=name,email,first_name,last_name,gender,age_range"), null, e.Account);
					var response = await req.GetResponseAsync();
					var obj = JObject.Parse(response.GetResponseText());
					var social = new GoogleUser();
					social.Name = obj["first_name"].ToString();
					social.FamilyName = obj["last_name"].ToString();
                    if (obj["email"] != null)
                    {
                        social.Email = obj["email"].ToString();
                    }
                    else
                    {
                        social.Email = obj["id"].ToString();
                    }
					social.Gender = obj["gender"].ToString();
					if (obj["birthday"] != null)
					{
						social.Birthday = obj["birthday"].ToString();
					}
					username.Text = social.Email;

					login(social);
				}

			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Error in 'OnAuthCompletedFb()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Only detaches the handlers; the user gets no message and stays on this page.
		/// </summary>
		void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
		{
			try
			{
				OAuth2Authenticator authenticator = sender as OAuth2Authenticator;

				if (authenticator != null)
				{
					authenticator.Completed -= OnAuthCompleted;
					authenticator.Error -= OnAuthError;
				}

			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Error in 'OnAuthError()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Detaches the handlers first. When sign-in succeeded, it fetches the Google user info,
		/// deserializes it into a GoogleUser, puts its email in the username field and calls login
		/// with it. A cancelled sign-in does nothing.
		/// </summary>
		async void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
		{
			try
			{
				OAuth2Authenticator authenticator = sender as OAuth2Authenticator;

				if (authenticator != null)
				{
					authenticator.Completed -= OnAuthCompleted;
					authenticator.Error -= OnAuthError;
				}
				GoogleUser googleUser = null;
				if (e.IsAuthenticated)
				{
					// If the user is authenticated, request their basic user data from Google
					var request = new OAuth2Request("GET", new Uri(SocialLoginHelper.UserInfoUrl), null, e.Account);
					var response = await request.GetResponseAsync();
					if (response != null)
					{
						// Deserialize the data
						string userJson = await response.GetResponseTextAsync();
						googleUser = Newtonsoft.Json.JsonConvert.DeserializeObject<GoogleUser>(userJson);

						if (googleUser != null)
						{
							username.Text = googleUser.Email;
							login(googleUser);
						}
					}

					// Only when an account was found before sign-in is that same account deleted
					// and saved again under the app's service name.
					if (account != null)
					{
						store.Delete(account, SocialLoginHelper.AppName);
						store.Save(account, SocialLoginHelper.AppName);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Error in 'OnAuthCompleted()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// A username is always required, but a password only for non-social logins. A local match
		/// logs in at once. Otherwise the server is asked, and its outcome leads to caching and
		/// login, the wrong-credentials alert, or registration for a social user.
		/// </summary>
		async void login(GoogleUser gUser = null)
		{
			try
			{
				
				if (string.IsNullOrEmpty(username.Text) ||
				   ((string.IsNullOrEmpty(pwd.Text)) && (_SocialLogin == false)))
				{
					await DisplayAlert(AppResources.RequiredFieldsTitle, AppResources.RequiredFieldsLogin, "OK");
					return;
				}

				// The social flag goes to the local lookup too, so a social user can match without
				// a password.
				User user = DatabaseHelper.GetUser(username.Text, pwd.Text, _SocialLogin);

				if (user == null)
				{

					if (ConnectionHelper.NetworkIsAvailable())
					{
						string email = username.Text;
						// The hash, not the typed password, is sent to the server and cached. For
						// a social login the password field may be empty, and its hash is sent
						// anyway.
						string hashedPwd = DatabaseHelper.MD5Hash(pwd.Text);
                        int serverError = 0;

                        IUserInfo info;

                        try
                        {
                            info = DependencyService.Get<IService>().Login(email, hashedPwd, _SocialLogin);

                            // A null answer means the server knows no such user. Password users
                            // see the wrong-credentials alert, and social users go to registration
                            // with gUser.
                            if (info != null)
                            {
                                // Caches the server user together with the typed email and hash,
                                // then turns the server Oid into the local id used for login.
                                DatabaseHelper.CreateOrUpdateUser(info, email, hashedPwd);
                                logInAndChangePage(DatabaseHelper.GetUserId(info.Oid));
                            }
                            else
                            {
                                if (_SocialLogin == false)
                                {
                                    await DisplayAlert(AppResources.WrongCredentialsTitle, AppResources.WrongCredentialsMessage, "OK");
                                }
                                else
                                {
                                    goToRegistration(gUser);
                                }
                            }

                        }
                        catch
                        {
                            // Any exception here, including one from logInAndChangePage, sets this
                            // flag. The server-error alert is shown after the try block.
                            serverError = 1;
                        }

                        if (serverError == 1) { 
                        await DisplayAlert(AppResources.ErrorTitle, AppResources.ServerError, "OK");
                        return;
                        }
					}
					else
					{
                        await DisplayAlert(AppResources.NetworkNotAvailableTitle, AppResources.ResourceManager.GetString("NetworkNotAvailable"), "OK");
						return;
					}
				}
				else
				{
					logInAndChangePage(user.Id);
				}
			}
			catch (Exception ex)
			{

                // A timeout is recognised by its message text and shown as a server error; any
                // other failure is wrapped and rethrown.
                if (ex.Message.Contains("The request timed out"))
                {
                    await DisplayAlert(AppResources.ErrorTitle, AppResources.ServerError, "OK");
                    return;
                }
                else
                {
                    throw new Exception(String.Format("Error in 'login()':{0}", ex.Message));
                }
			}
		}

		void goToRegistration(GoogleUser socialUser)
		{
			try
			{
				// true marks a social registration, which passes the provider's profile on to the
				// form.
				Navigation.PushAsync(new UserRegistration.MandatoryFieldsPage(true, socialUser));
			}
			catch (Exception ex)
			{
                throw new Exception(String.Format("Error in 'goToRegistration()':{0}", ex.Message));
			}
		}

		private Account getFirstAccount()
		{
			// Returns the first account the store yields for SocialLoginHelper.AppName.
			using (var accounts = AccountStore.Create().FindAccountsForService(SocialLoginHelper.AppName).GetEnumerator())
			{
				accounts.MoveNext();
				return accounts.Current;
			}
		}

        // Login into app.
        void logInAndChangePage(long id)
        {
            try
            {
                // The session settings are written before the user is read back, since the lookup
                // below uses SettingsHelper.LoggedUserId.
                SettingsHelper.IsLogged = true;
                SettingsHelper.LoggedUserId = id;
                SettingsHelper.LoggedUserEmail = username.Text;
                DatabaseHelper.SetAutomaticLoginFlag(id, false);

                User user = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);

                if (user != null)
                {
                    Dictionary<string, string> settings = new Dictionary<string, string>();

                    // Only the whole-number parts are compared. A stored "75.6" and a profile
                    // weight of 75.2 both give 75, so nothing changes. A profile weight of 80 adds
                    // "80". Values of zero or less are never copied, and an empty dictionary is
                    // still passed to SaveSettings.
                    if ((int)Double.Parse(DatabaseHelper.GetSetting("BikeWeight")) != (int)user.BikeWeight)
                    {
                        if (user.BikeWeight > 0)
                            settings.Add("BikeWeight", user.BikeWeight.ToString());
                    }

                    if ((int)Double.Parse(DatabaseHelper.GetSetting("Weight")) != (int)user.Weight)
                    {
                        if (user.Weight > 0)
                            settings.Add("Weight", user.Weight.ToString());
                    }

                    DatabaseHelper.SaveSettings(settings);
                }

                var activitySelection = new ActivitySelection(true);
                NavigationPage.SetHasNavigationBar(activitySelection, false);

                
                // The page is pushed onto the existing stack instead of replacing MainPage as App
                // does, so the login page stays beneath it.
                Navigation.PushAsync(activitySelection);

                // The login is logged after navigation has been started, so it is recorded even
                // before the new page appears.
                DatabaseHelper.AddLoginLog(id);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'logInAndChangePage()':{0}", ex.Message));
            }
        }

        // Force lowercase on writing username.
        private void Username_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Assigning Text raises this event again. That second pass finds the text already
            // lowercase, so it settles.
            if (!string.IsNullOrWhiteSpace(username.Text) && !string.IsNullOrEmpty(username.Text))
            {
                username.Text = username.Text.ToLower();
            }
        }

        // Go to the user registration page.
        void Register_Clicked(object sender, EventArgs e)
        {
            try
            {
                // false and no social user open the blank form for a normal registration.
                Navigation.PushAsync(new UserRegistration.MandatoryFieldsPage(false));
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'Register_Clicked()':{0}", ex.Message));
            }
        }
    }
}
