/*
 * CustomButton subtype that adds no members; its constructor does nothing extra.
 */
namespace Challenger
{
    public class FacebookLoginButton : CustomButton
    {
        public FacebookLoginButton()
        {
        }
    }
}
