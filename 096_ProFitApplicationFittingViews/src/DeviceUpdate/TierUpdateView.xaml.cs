/*
 * Code-behind that only loads this view's XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.DeviceUpdate
{
    public partial class TierUpdateView : UserControl
    {
        public TierUpdateView()
        {
            InitializeComponent();
        }
    }
}
