/*
 * Gathers the fixed values for a Google OAuth2 sign-in through Xamarin.Auth: a client id and
 * redirect URL per platform, the e-mail scope, Google's endpoints and one shared authenticator
 * slot.
 */
using Xamarin.Auth;

namespace Challenger
{
    /// <summary>
    /// OAuth settings of the Google sign-in. The client ids are placeholders, as the store ids in
    /// DeviceHelper are.
    /// </summary>
    public static class SocialLoginHelper
    {
        public static string AppName { get { return "Challenger"; } }

        public static string iOSClientId { get { return "YOUR_IOS_CLIENT_ID"; } }
        /// <summary>
        /// Each redirect URL repeats its platform's client id inside a reverse-domain scheme, so
        /// the two values must change together.
        /// </summary>
        public static string iOSRedirectUrl { get { return "com.googleusercontent.apps.YOUR_IOS_CLIENT_ID:/oauth2redirect"; } }
        public static string AndroidClientId { get { return "YOUR_ANDROID_CLIENT_ID"; } }
        public static string AndroidRedirectUrl { get { return "com.googleusercontent.apps.YOUR_ANDROID_CLIENT_ID:/oauth2redirect"; } }

        public static string Scope { get { return "https://www.googleapis.com/auth/userinfo.email"; } }
        public static string AuthorizeUrl { get { return "https://accounts.google.com/o/oauth2/auth"; } }
        public static string AccessTokenUrl { get { return "https://www.googleapis.com/oauth2/v4/token"; } }
        public static string UserInfoUrl { get { return "https://www.googleapis.com/oauth2/v2/userinfo"; } }

        /// <summary>
        /// This is one static slot for the whole process. It is null until some code assigns it,
        /// and a later assignment replaces the earlier authenticator.
        /// </summary>
        public static OAuth2Authenticator Authenticator { get; set; }
    }
}
