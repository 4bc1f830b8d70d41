/*
 * Terms page that RegistrationTerms opens. It keeps the user it is given. Continuing replaces it
 * with RegistrationInfo for that user, which pre-fills the names; quitting replaces it with
 * ActivitySelection. In both cases the new page has no navigation bar, and this page is removed
 * from the stack so Back cannot return to it.
 */
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;

namespace Challenger.TourRegistration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegistrationPrivacyTerms : ContentPage
	{
		/// <summary>
		/// The user is only passed on, never read here.
		/// </summary>
		private User _CUser { get; set; }

		public RegistrationPrivacyTerms()
		{
			InitializeComponent();
		}
		public RegistrationPrivacyTerms(User cUser)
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
		public void ContinueRegistration(object sender, EventArgs e)
		{
			try
			{

				var rc = new RegistrationInfo(_CUser);
				NavigationPage.SetHasNavigationBar(rc, false);

				Navigation.PushAsync(rc);
				Navigation.RemovePage(this);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in continueRegistration() => {0}", ex.Message));
			}
		}
	}
}
