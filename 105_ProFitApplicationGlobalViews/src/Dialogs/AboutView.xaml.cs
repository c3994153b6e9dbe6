using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// The view used to display the version of ProFit.
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// The content is bound to AboutViewModel.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
