/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout and adds
 * no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Cloud.PatientInvitationStatus
{
    public partial class CloudPatientInvitationStatusView : UserControl
    {
        public CloudPatientInvitationStatusView()
        {
            InitializeComponent();
        }
    }
}
