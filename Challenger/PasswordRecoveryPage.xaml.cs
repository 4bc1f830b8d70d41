/*
 * Builds a password-recovery form in code: a title, an e-mail entry and a send button, placed
 * under a header grid with a back icon. The entry is filled with the address passed in, or else
 * with the last login e-mail from the database. On submit, the page checks for a non-blank address
 * and network access and rejects Facebook-linked addresses. It then asks IService for recovery
 * and, on an empty reply, sets the force-login flag and opens LoginPage.
 */
using System;
using Challenger.Resources;
using Xamarin.Forms;

namespace Challenger
{
    public partial class PasswordRecoveryPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so both event handlers can read and rewrite the same entry.
        /// </summary>
        Entry username;

        public PasswordRecoveryPage(string usr)
        {
            InitializeComponent();

            SettingsHelper.CurrentWindowName = "PasswordRecoveryPage";
            DeviceHelper.ManageOrientationForCurrentPage();

            Label title = new Label
            {
                Text = AppResources.lblPasswordRecovery,
                TextColor = Color.White,
                WidthRequest = 300
            };

            username = new Entry()
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 300,
                Placeholder = "E-Mail",
                Keyboard = Keyboard.Email
            };

            // A null or empty usr falls back to the last e-mail stored at login.
            if (!string.IsNullOrEmpty(usr))
            {
                this.username.Text = usr;
            }
            else
            {
                this.username.Text = DatabaseHelper.GetLastLoginMail();
            }

            username.BackgroundColor = Color.FromRgb(33, 32, 32);
            username.TextColor = Color.FromRgb(161, 161, 161);
            // The handler is attached after the initial text is set, so the prefilled address is
            // not lowercased by it.
            username.TextChanged += Username_TextChanged;

            var submit = new Button
            {
                Text = AppResources.SendRequest,
                WidthRequest = 300,
                TextColor = Color.White
            };
            submit.Clicked += Submit_Clicked;

            var form = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children = { title, username, submit }
            };

            // Fill-and-expand options let this stack cover the whole page, with the header grid
            // (height argument 39) above the centred form.
            var bg = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    LayoutHelper.GetHeaderGrid(LayoutHelper.GetIcon ("menuIcon.png", UINavigationUtility.NavigationType.BACK), 39),
                    form
                }
            };

            this.BackgroundColor = Color.Black;
            this.Content = bg;
        }

        void Submit_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Whitespace-only input counts as empty and leads to the required-fields alert
                // instead of a request.
                if (!string.IsNullOrWhiteSpace(username.Text) && !string.IsNullOrEmpty(username.Text))
                {
                    if (!ConnectionHelper.NetworkIsAvailable())
                    {
                        DisplayAlert(AppResources.NetworkNotAvailableTitle, AppResources.NetworkNotAvailable, "OK");
                    }
                    else
                    {
                        // Facebook-linked addresses are stopped here, so no recovery request is
                        // sent for them.
                        if (DependencyService.Get<IService> ().IsFacebookUser (username.Text))
                        {
                            DisplayAlert("Error", "This email address is linked to a Facebook account. Please try to login using Facebook.", "Ok");
                            return;
                        }

                        // send request and wait for feedback
                        var res = DependencyService.Get<IService>().PasswordRecovery(username.Text);

                        // An empty or null reply means success; any other string is treated as the
                        // error text and shown as it is.
                        if (string.IsNullOrEmpty(res))
                        {
                            // The flag is stored for this address before navigation to the new
                            // LoginPage.
                            DatabaseHelper.SetForceLoginFlag(username.Text);
                            DisplayAlert("Info", AppResources.PasswordRecoveryOK, "OK");
                            var page = new LoginPage();
                            NavigationPage.SetHasNavigationBar(page, false);
                            Navigation.PushAsync(page);
                        }
                        else
                        {
                            DisplayAlert("Error", res, "OK");
                        }
                    }
                }
                else
                {
                    DisplayAlert(AppResources.RequiredFieldsTitle, AppResources.RequiredFieldsRecovery, "OK");
                }
            }
            catch (Exception exc)
            {
                // The new exception carries only the method name and the original message, not the
                // original exception object.
                throw new Exception(string.Format("Error in 'Submit_Clicked()':{0}", exc.Message));
            }
        }

        void Username_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (username != null && !string.IsNullOrWhiteSpace(username.Text) && !string.IsNullOrEmpty(username.Text))
            {
                username.Text = username.Text.ToLower();
            }
        }
    }
}
