namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for TechSupportKeyValidationView.xaml
    /// </summary>
    public partial class TechSupportKeyValidationView
    {
        public TechSupportKeyValidationView()
        {
            InitializeComponent();
        }
    }
}
