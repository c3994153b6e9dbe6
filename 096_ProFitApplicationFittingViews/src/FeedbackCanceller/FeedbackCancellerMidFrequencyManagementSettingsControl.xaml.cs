/*
 * Code-behind for the mid-frequency management settings control; the constructor only loads its
 * XAML, so its behaviour comes from markup and bindings.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    /// <summary>
    /// Interaction logic for FeedbackCancellerMidFrequencyManagementSettingsControl.xaml
    /// </summary>
    public partial class FeedbackCancellerMidFrequencyManagementSettingsControl : UserControl
    {
        public FeedbackCancellerMidFrequencyManagementSettingsControl()
        {
            InitializeComponent();
        }
    }
}
