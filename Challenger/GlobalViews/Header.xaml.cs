/*
 * A Grid whose layout and child views are loaded from its XAML by InitializeComponent.
 */
using Xamarin.Forms;

namespace Challenger.GlobalViews
{
    public partial class Header : Grid
    {
        public Header()
        {
            InitializeComponent();
        }
    }
}
