/*
 * Code-behind for the firmware parameters view, which only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox.Parameters.Views
{
    public partial class FirmwareParametersView : UserControl
    {
        public FirmwareParametersView()
        {
            InitializeComponent();
        }
    }
}
