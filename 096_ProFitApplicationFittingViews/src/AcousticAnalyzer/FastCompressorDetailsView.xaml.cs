using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// View for Fast Compressor comfort class details page
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class FastCompressorDetailsView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FastCompressorDetailsView()
        {
            // NonShared export gives every import a new instance of this view.
            InitializeComponent();
        }
    }
}
