/*
 * Sets up the app at launch and chooses its first page. On iOS and Android it reads the device
 * culture for the resource strings and then sets the locale to English. It prepares the local
 * database and default settings and clears both sync flags. It then opens the StartPage intro, the
 * login page, or ActivitySelection for a user already stored as logged in. The lifecycle overrides
 * keep SettingsHelper.IsMinimized true only while the app sleeps.
 */
using System;
using Challenger.Resources;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Resources;

namespace Challenger
{
	public partial class App : Application
	{
		/// <summary>
		/// LoginPage assigns this callback each time one is built, so the newest login page
		/// receives the token string.
		/// </summary>
		public static Action<string> PostSuccessFacebookAction { set; get; }

		public App()
		{
			try
			{
				InitializeComponent();

				if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
				{
					// The device culture is read here, before the next line sets the locale to
					// English, so resource strings follow the device language.
					AppResources.Culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
					DependencyService.Get<ILocalize>().SetLocale(new CultureInfo("en"));
				}

				DatabaseHelper.CreateDatabase();
				DatabaseHelper.SaveDefaultSettings();

				SettingsHelper.IsSync = false;
				SettingsHelper.IsBgSync = false;

				bool skipIntroVideo = false;

				// A failed settings read is swallowed, which leaves the intro shown. Only the
				// exact text "True" skips it.
				try
				{
					if (DatabaseHelper.GetSetting("SkipIntroVideo") == "True")
					{
						skipIntroVideo = true;
					}
				}
				catch (Exception) { }
				
				if (skipIntroVideo)
				{
					long loggedUserId = DatabaseHelper.GetLoggedUserId();

					// An id of zero or less means nobody is remembered, so the login page opens
					// instead.
					if (loggedUserId > 0)
					{
                        SettingsHelper.IsLogged = true;
                        SettingsHelper.LoggedUserId = loggedUserId;

                        var activitySelection = new ActivitySelection(true);
                        NavigationPage.SetHasNavigationBar(activitySelection, false);
                        MainPage = new NavigationPage(activitySelection);

                        DatabaseHelper.AddLoginLog(loggedUserId);
					}
					else
					{
						var loginPage = new LoginPage();
                        NavigationPage.SetHasNavigationBar(loginPage, false);
                        MainPage = new NavigationPage(loginPage);
					}
				}
				else
				{
					var startPage = new StartPage();
                    NavigationPage.SetHasNavigationBar(startPage, false);
                    MainPage = new NavigationPage(startPage);
				}


			}
			catch (Exception ex)
			{
				// Startup failures are only logged, which can leave MainPage unset.
				LogHelper.WriteLog(ex.Message);
			}
		}

		protected override void OnStart()
		{
			// Handle when your app starts
			SettingsHelper.IsMinimized = false;
		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps
			SettingsHelper.IsMinimized = true;
        }

		protected override void OnResume()
		{
			// Handle when your app resumes
			SettingsHelper.IsMinimized = false;
		}
	}
}
