using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.GetStarted
{
    /// <summary>
    /// This view allows us to detect and display a list of available programmers on the system.
    /// </summary>
    public partial class ProgrammerPanel : UserControl
    {
        /// <summary>
        /// All behaviour is defined in XAML and bindings.
        /// </summary>
        public ProgrammerPanel()
        {
            InitializeComponent();
        }
    }
}
