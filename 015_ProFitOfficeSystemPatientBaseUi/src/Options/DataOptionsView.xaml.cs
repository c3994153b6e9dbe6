using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    /// <summary>
    /// Interaction logic for DataOptionsView.xaml
    /// </summary>
    public partial class DataOptionsView
    {
        /// <summary>
        /// Plain view; bindings supply all content.
        /// </summary>
        public DataOptionsView()
        {
            InitializeComponent();
        }
    }
}
