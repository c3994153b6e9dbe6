using System.Windows.Controls;
using System.ComponentModel.Composition;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Displays the directionality details of the acoustic analyzer
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class AcousticAnalyzerDirectionalityDetailsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AcousticAnalyzerDirectionalityDetailsView"/> class.
        /// </summary>
        public AcousticAnalyzerDirectionalityDetailsView()
        {
            // Created fresh for every import because the part is NonShared.
            InitializeComponent();
        }
    }
}
