// Stand-in for the Rg.Plugins.Popup package: the popup stack, kept over Forms' modal navigation
// of Application.Current.MainPage.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> _Popups = new List<PopupPage>();

        public static async Task PushAsync(PopupPage page, bool animate = true)
        {
            _Popups.Add(page);
            await Application.Current.MainPage.Navigation.PushModalAsync(page, animate);
        }

        /// <summary>
        /// Pops the top popup. With no popup open it does nothing.
        /// </summary>
        public static async Task PopAsync(bool animate = true)
        {
            var navigation = Application.Current.MainPage.Navigation;
            // A popup closed another way (the back key) is no longer on the modal stack.
            _Popups.RemoveAll(p => !navigation.ModalStack.Contains(p));
            if (_Popups.Count == 0)
            {
                return;
            }
            var page = _Popups[_Popups.Count - 1];
            if (navigation.ModalStack[navigation.ModalStack.Count - 1] == page)
            {
                _Popups.Remove(page);
                await navigation.PopModalAsync(animate);
            }
        }
    }
}
