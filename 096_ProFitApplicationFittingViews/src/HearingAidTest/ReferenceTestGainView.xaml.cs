/*
 * Code-behind for the reference-test gain view. Its constructor only loads the layout defined in
 * XAML through InitializeComponent, leaving all behaviour to the markup.
 */
using PRINOZO.VirtualFitting.Features.Framework;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.HearingAidTest
{
    /// <summary>
    /// Interaction logic for ReferenceTestGainView.xaml
    /// </summary>
    public partial class ReferenceTestGainView : UserControl
    {
        public ReferenceTestGainView()
        {
            InitializeComponent();
        }
    }
}
