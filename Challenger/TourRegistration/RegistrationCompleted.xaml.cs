/*
 * Final registration page. Constructed with a user, it first uploads every pending purchase from
 * DatabaseHelper and marks a user as synced only when its upload returns true. It then reloads the
 * user by id and fills the [AMOUNT] and [IDFROMSERVER] placeholders in the bank-details label. The
 * home button replaces this page with ActivitySelection.
 */
using Xamarin.Forms;
using Xamarin.Auth;
using System;
using Challenger.Resources;


using Plugin.InAppBilling;
using Xamarin.Forms.Xaml;

namespace Challenger.TourRegistration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegistrationCompleted : ContentPage
	{

		private User _CUser { get; set; }

		public RegistrationCompleted()
		{
			InitializeComponent();
		}

		public RegistrationCompleted(User cUser)
		{
			InitializeComponent();

			//Update info on server

			foreach (var user in DatabaseHelper.GetPurchasesToUpload())
			{
				if (DependencyService.Get<IService>().UploadPurchases(user))
				{
					DatabaseHelper.SetUserAsSynked(user);
				}
			}

			if (cUser != null)
			{
				_CUser = cUser;

				_CUser = DatabaseHelper.GetUserById(cUser.Id);
				
				int fee = 15;
				// The amount is the fixed part plus 15 per buffet registration: a discounted user
				// with RegisteredToChampionsBuffet 1 gets 25 + 15 = 40, and a full-price user with
				// 0 gets 50.
				int fixedAmount = _CUser.ChampionsTourDiscounted ? 25 : 50;
				//Write bank data on label
				BankDetailsLabel.Text = BankDetailsLabel.Text.Replace("[AMOUNT]", (fixedAmount + (fee * _CUser.RegisteredToChampionsBuffet)).ToString());
				// Both replacements read the label's current text, so each placeholder is filled
				// once, from the XAML text.
				BankDetailsLabel.Text = BankDetailsLabel.Text.Replace("[IDFROMSERVER]", _CUser.IdFromServer.ToString());
			}
		}
		private void HomeButton_Clicked(object sender, EventArgs e)
		{
			try
			{
				var activitySelection = new ActivitySelection(false, null, null, null, true);
				NavigationPage.SetHasNavigationBar(activitySelection, false);

				Navigation.PushAsync(activitySelection);
				// Removing this page after the push keeps Back from returning to it.
				Navigation.RemovePage(this);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in HomeButton_Clicked() => {0}", ex.Message));

			}
		}
	}
}
