/*
 * Welcome step of the tour registration. The constructor puts the user's server ID into the body
 * text, and once more than 1000 users are registered it shows a different message instead. The two
 * button handlers then move on to the terms page or back to activity selection. Both handlers
 * remove this page after pushing the next one, so it never stays on the back stack.
 */
using System;

using Xamarin.Forms;
using Challenger.ChampionsTours;

namespace Challenger.TourRegistration
{
	public partial class RegistrationWelcome : ContentPage
	{
        User _CUser;

        public RegistrationWelcome()
		{
			InitializeComponent ();
		}

        public RegistrationWelcome(User cUser)
        {
            InitializeComponent();
            _CUser = cUser;

            // With a null user the XAML text is left as it is, placeholders included.
            if (cUser != null)
            {
                BodyLabel.Text = BodyLabel.Text.Replace("[IDFROMSERVER]", cUser.IdFromServer.ToString());

                //MEMBERSHIP LIMIT – IF ABOVE 1000 ATHLETES CHANGE THIS MESSAGE TO STRING

                bool limitExceed = false;
                if (DependencyService.Get<IService>().CountAllChampionsTourRegisteredUsers() > 1000)
                {
                    limitExceed = true;
                }

                // Example: with 1001 registered users the whole text is replaced by the popup
                // resource, discarding the substitution above. Exactly 1000 keeps the original
                // text.
                if (limitExceed)
                {
                    BodyLabel.Text = Challenger.Resources.AppResources.GDCEventPopupBody.Replace("[IDFROMSERVER]", cUser.IdFromServer.ToString());
                }

                //AMOUNT RULE REMOVED
                BodyLabel.Text = BodyLabel.Text.Replace("- AMOUNT: [AMOUNT]€", string.Empty);
                // Both the English and the Italian amount lines are stripped, whichever body text
                // was chosen above.
                BodyLabel.Text = BodyLabel.Text.Replace("- IMPORTO: [AMOUNT]€", string.Empty);
            }
        }

        public void QuitRegistration(object sender, EventArgs e)
        {
            try
            {
                var page = new ActivitySelection(false);

                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushAsync(page);
                // Removing this page after the push keeps the back button from returning to the
                // welcome screen.
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                // Only the inner message survives, prefixed with the handler name.
                throw new Exception(String.Format("Error in quitRegistration() => {0}", ex.Message));
            }
        }

        public void ContinueRegistration(object sender, EventArgs e)
        {
            try
            {
                var page = new RegistrationTerms(_CUser);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushAsync(page);
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in continueRegistration() => {0}", ex.Message));
            }
        }
    }
}
