/*
 * Code-behind for a user control whose only logic is loading its XAML in the constructor.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    /// <summary>
    /// Interaction logic for FbcSimulatedSettingsView.xaml
    /// </summary>
    public partial class FbcSimulatedSettingsView : UserControl
    {
        public FbcSimulatedSettingsView()
        {
            InitializeComponent();
        }
    }
}
