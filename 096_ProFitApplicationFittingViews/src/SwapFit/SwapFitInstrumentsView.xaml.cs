/*
 * Code-behind for the swap-fit instruments view; the constructor only builds the XAML-declared
 * content through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.SwapFit
{
    /// <summary>
    /// Interaction logic for SwapFitInstrumentsView.xaml
    /// </summary>
    public partial class SwapFitInstrumentsView : UserControl
    {
        public SwapFitInstrumentsView()
        {
            InitializeComponent();
        }
    }
}
