/*
 * Code-behind for the data injection page view; it only loads the XAML-defined layout through
 * InitializeComponent.
 */
namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Interaction logic for BinauralDataInjectionPageView
    /// </summary>
    public partial class BinauralDataInjectionPageView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BinauralDataInjectionPageView"/> class.
        /// </summary>
        public BinauralDataInjectionPageView()
        {
            InitializeComponent();
        }
    }
}
