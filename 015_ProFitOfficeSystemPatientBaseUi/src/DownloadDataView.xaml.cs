using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for DownloadDataView.xaml
    /// </summary>
    public partial class DownloadDataView : UserControl
    {
        /// <summary>
        /// The view holds only OK and Cancel buttons bound to the view model's commands.
        /// </summary>
        public DownloadDataView()
        {
            InitializeComponent();
        }
    }
}
