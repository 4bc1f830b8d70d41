/*
 * Xamarin.Forms label with a Name string and an OriginalColor that each instance sets to white.
 */
using Xamarin.Forms;

namespace Challenger
{
    public class CustomLabel : Label
    {
        public string Name { get; set; }
        public Color OriginalColor { get; set; }

        public CustomLabel()
        {
            OriginalColor = Color.White;
        }
    }
}
