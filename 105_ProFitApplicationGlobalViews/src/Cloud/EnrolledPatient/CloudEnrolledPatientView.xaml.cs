/*
 * Code-behind for the enrolled patient view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Cloud.EnrolledPatient
{
    public partial class CloudEnrolledPatientView : UserControl
    {
        public CloudEnrolledPatientView()
        {
            InitializeComponent();
        }
    }
}
