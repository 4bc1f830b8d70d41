/*
 * A XAML markup extension that treats Text as a key into the app's resource strings and returns
 * the string for the device culture. If the key is missing, it returns the key itself. The
 * ResourceManager is built lazily once and shared by all instances, and each instance reads the
 * device culture in its constructor on iOS and Android only.
 */
using Challenger.Resources;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Challenger
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "Challenger.Resources.AppResources";

        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(
            () => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public string Text { get; set; }

        public TranslateExtension()
        {
            // check runtimeplatform because else the call to the interface
            // will crash the UITest because its an other assembly
            if (Device.RuntimePlatform == "iOS" ||
                Device.RuntimePlatform == "Android")
            {
                // On other platforms ci stays null.
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;

            // A null ci makes ResourceManager use the current UI culture.
            var translation = ResMgr.Value.GetString(Text, ci);

            // Falls back to the key, so an unknown "Foo" displays "Foo".
            if (translation == null)
                translation = Text;

            return translation;
        }

    }
}
