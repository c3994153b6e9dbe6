using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox.Tools
{
    /// <summary>
    /// Defines the view of the ToolsViewModel
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1515:Consider making public types internal", Justification = "Have to be public to comply with PAX1!")]
    public partial class ToolsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsView"/> class
        /// </summary>
        public ToolsView()
        {
            // Loads the XAML-defined content; it must run before any named element is used.
            InitializeComponent();
        }
    }
}
