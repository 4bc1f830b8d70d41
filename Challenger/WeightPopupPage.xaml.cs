/*
 * Shows a popup that asks for the user's weight as a number and saves it with
 * DatabaseHelper.UpdateUserWeight. The constructor builds the label, entry and confirm button in
 * code. The confirm handler paints the entry red for blank or non-numeric input; otherwise it
 * saves the value and closes the popup. Background taps do not close it.
 */
using Challenger.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Challenger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeightPopupPage : PopupPage
    {
        private CustomEntry _TextBox;

        public WeightPopupPage()
        {
            InitializeComponent();

            var description = LayoutHelper.CreateLabel(AppResources.DescrPopupWeight, 150 , Color.Black, 14);

            var btnDone = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Text = AppResources.Confirm,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromRgb(255, 0, 1)
            };
            btnDone.Clicked += BtnDone_Clicked;


            _TextBox = new CustomEntry()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 150,
            };

            var stack = new StackLayout()
            {
                Padding = new Thickness(20),

                Spacing = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Children =
                {
                    description,
                    _TextBox,
                    btnDone
                }
            };

            this.Content = stack;
        }

        void BtnDone_Clicked(object sender, EventArgs e)
        {
            

            //errore
            double weight = 0;
            // Double.TryParse uses the current culture. Under a comma-decimal locale "72,5" parses
            // as 72.5, but under en-US the comma is a thousands separator and it reads as 725.
            // Zero and negative numbers pass this check.
            if (string.IsNullOrWhiteSpace(_TextBox.Text ) ||  ! Double.TryParse(_TextBox.Text , out weight))
            {
                _TextBox.BackgroundColor = Color.Red;
                return;
            }

            


            var user = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
            // Unlike the info popup, this saves and closes without checking that a user was found.
            DatabaseHelper.UpdateUserWeight(weight );
            PopupNavigation.PopAsync(true);

        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }
    }
}
