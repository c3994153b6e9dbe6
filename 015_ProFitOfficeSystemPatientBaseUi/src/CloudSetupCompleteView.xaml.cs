/*
 * Code-behind for the cloud setup complete view; the constructor just loads its XAML layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for CloudSetupCompleteView.xaml
    /// </summary>
    public partial class CloudSetupCompleteView : UserControl
    {
        public CloudSetupCompleteView()
        {
            InitializeComponent();
        }
    }
}
