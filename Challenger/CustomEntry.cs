/*
 * An Entry subclass that adds a settable Name string to the control.
 */
using Xamarin.Forms;

namespace Challenger
{
    public class CustomEntry : Entry
    {
        #region Public properties

        public string Name { get; set; }

        #endregion

        public CustomEntry() {}
    }
}
