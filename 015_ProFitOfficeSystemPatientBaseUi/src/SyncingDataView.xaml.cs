using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for SyncingDataView.xaml
    /// </summary>
    public partial class SyncingDataView : UserControl
    {
        public SyncingDataView()
        {
            InitializeComponent();
        }

    }
}
