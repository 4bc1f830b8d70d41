/*
 * A Xamarin.Forms Picker subclass that adds only a settable Name string property.
 */
using Newtonsoft.Json;
using System.Net.Http;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Plugin.Settings;


namespace Challenger
{
    public class CustomPicker : Picker
    {
        public string Name { get; set; }
    }
}
