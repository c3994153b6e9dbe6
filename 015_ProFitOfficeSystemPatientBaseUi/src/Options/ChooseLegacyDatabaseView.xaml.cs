/*
 * Code-behind for a user control; the constructor only loads its XAML content and adds no logic.
 */
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    /// <summary>
    /// Interaction logic for ChooseLegacyDatabaseView.xaml
    /// </summary>
    public partial class ChooseLegacyDatabaseView : UserControl
    {
        public ChooseLegacyDatabaseView()
        {
            InitializeComponent();
        }
    }
}
