/*
 * Code-behind for the accessories view; its only job is loading the XAML-defined layout through
 * InitializeComponent when the view is constructed.
 */
namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Interaction logic for AccessoriesView
    /// </summary>
    public partial class AccessoriesView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessoriesView"/> class.
        /// </summary>
        public AccessoriesView()
        {
            InitializeComponent();
        }
    }
}
