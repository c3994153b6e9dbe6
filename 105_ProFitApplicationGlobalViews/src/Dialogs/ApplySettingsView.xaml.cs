using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Dialog used to apply settings to the hearing aids and write to a file.
    /// </summary>
    public partial class ApplySettingsView : UserControl
    {
        /// <summary>
        /// The content is bound to ApplySettingsViewModel.
        /// </summary>
        public ApplySettingsView()
        {
            InitializeComponent();
        }
    }
}
