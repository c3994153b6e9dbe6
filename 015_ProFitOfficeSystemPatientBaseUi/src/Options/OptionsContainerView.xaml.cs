using System.Windows;
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    /// <summary>
    /// Interaction logic for OptionsContainerView.xaml
    /// </summary>
    public partial class OptionsContainerView : UserControl
    {
        /// <summary>
        /// Set by whoever opens the dialog and read after it closes.
        /// </summary>
        public bool ShowAddEditUserControl; //- used to indicate the dialog on show should call the "ShowMaintenance" on IUserManagement when this Dialog closes    

        public OptionsContainerView()
        {
            InitializeComponent();
        }
    }
}
