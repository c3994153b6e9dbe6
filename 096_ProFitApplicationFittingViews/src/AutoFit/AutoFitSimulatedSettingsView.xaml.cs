/*
 * Code-behind that only loads the settings view's XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AutoFit
{
    public partial class AutoFitSimulatedSettingsView : UserControl
    {
        public AutoFitSimulatedSettingsView()
        {
            InitializeComponent();
        }
    }
}
