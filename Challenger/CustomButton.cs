/*
 * Xamarin.Forms button that also carries a free-form Name string.
 */
using Xamarin.Forms;

namespace Challenger
{
    public class CustomButton : Button
    {
        public string Name { get; set; }
    }
}
