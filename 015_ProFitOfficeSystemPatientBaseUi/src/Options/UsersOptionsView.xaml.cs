/*
 * Code-behind for the users options view; the constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    /// <summary>
    /// Interaction logic for UsersOptionsView.xaml
    /// </summary>
    public partial class UsersOptionsView : UserControl
    {
        public UsersOptionsView()
        {
            InitializeComponent();
        }
    }
}
