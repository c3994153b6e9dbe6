/*
 * Code-behind for the admin access change view; its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for AdminAccessChangeView.xaml
    /// </summary>
    public partial class AdminAccessChangeView : UserControl
    {
        public AdminAccessChangeView()
        {
            InitializeComponent();
        }
    }
}
