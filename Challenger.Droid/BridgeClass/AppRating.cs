using System;
using Xamarin.Forms;

namespace Challenger.Droid.BridgeClass
{
    /// <summary>
    /// Opens the app's page in the store, where the user rates it.
    /// </summary>
    public class AppRating : IAppRating
    {
        public void Show()
        {
            Device.OpenUri(new Uri("market://details?id=" + Android.App.Application.Context.PackageName));
        }
    }
}
