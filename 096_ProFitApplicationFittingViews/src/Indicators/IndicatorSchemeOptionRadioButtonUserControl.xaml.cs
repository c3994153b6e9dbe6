/*
 * Code-behind for the indicator scheme option radio-button user control; its only code is the
 * constructor call that loads the XAML layout.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Interaction logic for IndicatorSchemeOptionRadioButtonUserControl.xaml
    /// </summary>
    public partial class IndicatorSchemeOptionRadioButtonUserControl : UserControl
    {
        public IndicatorSchemeOptionRadioButtonUserControl()
        {
            InitializeComponent();
        }
    }
}
