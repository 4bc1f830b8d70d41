/*
 * Terms page of the tour registration. It keeps the user it is given. Continuing replaces it with
 * RegistrationPrivacyTerms, and quitting replaces it with ActivitySelection. Each new page is
 * shown without a navigation bar, and this page is removed after the push.
 */
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;

namespace Challenger.TourRegistration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegistrationTerms : ContentPage
	{
		private User _CUser { get; set; }

		public RegistrationTerms()
		{
			InitializeComponent();
		}
		public RegistrationTerms(User cUser)
		{
			InitializeComponent();
			_CUser = cUser;
		}
		public void QuitRegistration(object sender, EventArgs e)
		{
			try
			{
				var activitySelection = new ActivitySelection(false, null, null, null, true);
				NavigationPage.SetHasNavigationBar(activitySelection, false);

				Navigation.PushAsync(activitySelection);
				Navigation.RemovePage(this);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in quitRegistration() => {0}", ex.Message));

			}
		}
		/// <summary>
		/// The user is forwarded unchanged and reaches RegistrationInfo and RegistrationCompleted
		/// through the following pages.
		/// </summary>
		public void ContinueRegistration(object sender, EventArgs e)
		{
			try
			{

				var rc = new RegistrationPrivacyTerms(_CUser);
				NavigationPage.SetHasNavigationBar(rc, false);

				Navigation.PushAsync(rc);
				// Removing this page after the push keeps Back from returning to the terms.
				Navigation.RemovePage(this);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in continueRegistration() => {0}", ex.Message));

			}
		}
	}
}
