/*
 * Code-behind for the syncing login data view; it only loads the view's XAML markup.
 */
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for SyncingLoginDataView.xaml
    /// </summary>
    public partial class SyncingLoginDataView : UserControl
    {
        public SyncingLoginDataView()
        {
            InitializeComponent();

        }

    }
}
