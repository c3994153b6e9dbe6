/*
 * Code-behind for the input gain view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox
{
    public partial class InputGainView : UserControl
    {
        public InputGainView()
        {
            InitializeComponent();
        }
    }
}
