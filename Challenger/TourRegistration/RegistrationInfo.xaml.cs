/*
 * Collects personal, address and medical-certificate data for the tour registration. The two image
 * buttons take or pick a photo through the media plugin and keep its bytes in medicalCertificate,
 * marking the source used last. SendRegistration checks the fields in a fixed order, saves them
 * through DatabaseHelper.SetChampionsTourInfo and replaces this page with RegistrationCompleted
 * for the same user. If a check fails, an alert is shown and the page stays.
 */
using Challenger.Resources;
using Plugin.InAppBilling;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Challenger.TourRegistration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegistrationInfo
	{

		private User _CUser { get; set; }
		/// <summary>
		/// Holds the bytes of the latest photo from either button. It is null until one succeeds,
		/// and SendRegistration never saves while it is null.
		/// </summary>
		byte[] medicalCertificate = null;

		public RegistrationInfo()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Pre-fills the names from the user. With a null user, the fields stay empty and
		/// RegistrationCompleted later receives null.
		/// </summary>
		public RegistrationInfo(User cUser)
		{
			InitializeComponent();
			if (cUser != null)
			{
				_CUser = cUser;
				FirstNameTextBox.Text = cUser.FirstName;
				LastNameTextBox.Text = cUser.LastName;
			}
		}


		private async void TakeImage_Clicked(object sender, EventArgs e)
		{
			try
			{
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					await DisplayAlert("No Camera", "Camera not available", "OK");
					return;
				}

				// The photo is saved under a fixed file name, so the label below always shows
				// image.jpg.
				var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
				{
					Directory = "ChallengerUploads",
					CompressionQuality = 92,
					PhotoSize = PhotoSize.Small,
					Name = "image.jpg"
				});

				// With no file, the earlier certificate and labels are left as they were.
				if (file == null)
					return;

				// The file stream is copied into memory and disposed, and the bytes are then kept
				// as an array that no longer depends on the file.
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (Stream stream = file.GetStream())
						stream.CopyTo(memoryStream);
					medicalCertificate = memoryStream.ToArray();
					// The check mark shows which button supplied the current image, and the other
					// button's text is reset.
					ButtonTakeImage.Text = "✔";
					ButtonPickImage.Text = AppResources.PickImage;
					MedicalCertLabel.Text = string.Format("{0} - image.jpg", AppResources.MedicalCertificate);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in PickImage_Clicked() => {0}", ex.Message));
			}
		}
		private async void PickImage_Clicked(object sender, EventArgs e)
		{
			try
			{
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsPickPhotoSupported)
				{
					await DisplayAlert("Error", "Not supported", "OK");
					return;
				}
				var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
				{
					CompressionQuality = 92,
					PhotoSize = PhotoSize.Medium
				});

				if (file == null)
					return;

				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (Stream stream = file.GetStream())
						stream.CopyTo(memoryStream);
					medicalCertificate = memoryStream.ToArray();
					ButtonPickImage.Text = "✔";
					ButtonTakeImage.Text = AppResources.TakeImage;
					// Keeps only the text after the last '/': for "/storage/pics/cert.jpg",
					// LastIndexOf gives 13 and Remove(0, 14) leaves "cert.jpg". With no '/', the
					// index is -1 and nothing is removed.
					var label = file.Path.Remove(0, file.Path.LastIndexOf('/') + 1);
					MedicalCertLabel.Text = string.Format("{0} - {1}", AppResources.MedicalCertificate, label);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Error in PickImage_Clicked() => {0}", ex.Message));
			}
		}

		private void SendRegistration(object sender, EventArgs e)
		{
			try
			{
				string FirstName = FirstNameTextBox.Text;
				string LastName = LastNameTextBox.Text;

				string CityName = CityTextBox.Text;
				string ProvinceName = ProvinceTextBox.Text;
				string StreetName = StreetTextBox.Text;
				string StreetHouseNumber = HouseNumberTextBox.Text;

				string CodiceFiscale = CodFiscaleTextBox.Text;
				string CAP = CAPTextBox.Text;
				string FederationCardNumber = FederationCardTextBox.Text;
				// The switch is stored as 1 or 0 and passed on as registeredForBuffet.
				int IsItalian = JalvilinSwitch.IsToggled ? 1 : 0;
				bool AreRegOpen = true;

				var service = DependencyService.Get<IService>();

				// AreRegOpen becomes false once the service counts 1001 or more users (more than
				// 1000), and it is saved as isDiscounted.
				if (service.CountAllChampionsTourRegisteredUsers() > 1000) { AreRegOpen = false; }
				// The stepper's double value is truncated to an int.
				int NumberOfPeople = (int)NumberOfPeopleStepper.Value;

				string checkFieldsResult = string.Empty;

				// Checks run in this order, and only the first failure is reported. With names and
				// address filled but no certificate, the message depends on whether a federation
				// card number was typed. The fiscal code is checked last, and CAP is not checked.
				if (string.IsNullOrEmpty(FirstName)) { checkFieldsResult = "First Name"; }
				else if (string.IsNullOrEmpty(LastName)) { checkFieldsResult = "Last Name"; }
				else if (string.IsNullOrEmpty(CityName)) { checkFieldsResult = "City"; }
				else if (string.IsNullOrEmpty(ProvinceName)) { checkFieldsResult = "Province"; }
				else if (string.IsNullOrEmpty(StreetName)) { checkFieldsResult = "Street"; }
				else if (string.IsNullOrEmpty(StreetHouseNumber)) { checkFieldsResult = "House Number"; }
				else if (string.IsNullOrEmpty(FederationCardNumber) && medicalCertificate == null) { checkFieldsResult = "You must specify a federation card number or upload a valid medical certificate"; }
				else if (medicalCertificate == null) { checkFieldsResult = "You must upload a valid medical certificate or a photo of your Federation card"; }
				else if (string.IsNullOrEmpty(CodiceFiscale)) { checkFieldsResult = "Codice Fiscale"; }

				if (string.IsNullOrEmpty(checkFieldsResult))
				{
					// Reached only when every check has passed; the data is saved before any
					// navigation.
					DatabaseHelper.SetChampionsTourInfo(
						isDiscounted: AreRegOpen,
						registeredForBuffet: IsItalian,
						federationCardNumber: FederationCardNumber,
						medicalCertificate: medicalCertificate,
						numberOfPeople: NumberOfPeople,
						cap: CAP,
						firstName: FirstName,
						lastName: LastName,
						city: CityName,
						province: ProvinceName,
						street: StreetName,
						houseNumber: StreetHouseNumber,
						codFiscale: CodiceFiscale);

					var rc = new RegistrationCompleted(_CUser);
					NavigationPage.SetHasNavigationBar(rc, false);

					Navigation.PushAsync(rc);
					// PushAsync is not awaited, and this page is removed so Back does not return
					// to the form.
					Navigation.RemovePage(this);
				}
				else
				{
					//If Some info is missing display alert informing the user
					DisplayAlert("Invalid data", string.Format("Please check your details [{0}]", checkFieldsResult), "Ok");
				}
			}
			catch (Exception ex)
			{
				// Rethrows a new exception that carries only the original message.
				throw new Exception(string.Format("Error in quitRegistration() => {0}", ex.Message));
			}
		}

		/// <summary>
		/// Leaves the form without saving anything and replaces this page with ActivitySelection.
		/// </summary>
		private void QuitRegistration(object sender, EventArgs e)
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
	}
}
