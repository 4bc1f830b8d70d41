/*
 * A tap on a FacebookLoginButton runs an OAuth2 sign-in through Xamarin.Auth's presenter, and a
 * successful result hands the token to shared code.
 */
using System;
using Android.Content;
using Challenger;
using Challenger.Droid.Renderer;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(FacebookLoginButton), typeof(FacebookLoginButtonRenderer))]
namespace Challenger.Droid.Renderer
{
    // A tap signs in with Facebook and hands the access token to App.PostSuccessFacebookAction.
    public class FacebookLoginButtonRenderer : ButtonRenderer
    {
        public FacebookLoginButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // Unhooking the old element keeps a reused renderer from handling one tap twice or
            // holding the previous button.
            if (e.OldElement != null)
                e.OldElement.Clicked -= Button_Clicked;
            if (e.NewElement != null)
                e.NewElement.Clicked += Button_Clicked;
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // Each tap builds a new authenticator that asks for the email scope, so repeated taps
            // start separate login flows.
            var authenticator = new OAuth2Authenticator(
                "YOUR_FACEBOOK_APP_ID",
                null,
                "email",
                new Uri("https://m.facebook.com/dialog/oauth/"),
                new Uri("https://www.facebook.com/connect/login_success.html"),
                null);

            authenticator.Completed += (s, args) =>
            {
                // A cancelled or failed login does nothing, and the null-conditional call skips
                // the hand-off when PostSuccessFacebookAction is unset.
                if (args.IsAuthenticated)
                    App.PostSuccessFacebookAction?.Invoke(args.Account.Properties["access_token"]);
            };

            var presenter = new Xamarin.Auth.Presenters.OAuthLoginPresenter();
            presenter.Login(authenticator);
        }
    }
}
