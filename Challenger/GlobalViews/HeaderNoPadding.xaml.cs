/*
 * A Grid header whose layout is loaded from its XAML by InitializeComponent.
 */
using Xamarin.Forms;

namespace Challenger.GlobalViews
{
    public partial class HeaderNoPadding : Grid
    {
        public HeaderNoPadding()
        {
            InitializeComponent();
        }
    }
}
