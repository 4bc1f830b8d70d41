// Stand-in for the Rg.Plugins.Popup package: the popup page. Here a popup is a page pushed
// modally (see PopupNavigation); no renderer draws it over the page below.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Whether a tap on the background closes the popup; pages override it.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}
