using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AcousticAnalyzer {
    
    
    /// <summary>
    /// The user control for the sound manager detail view
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SoundManagerComfortDetailsView : UserControl
    {
        /// <summary>
        /// Exported as NonShared, so each import through MEF gets a new instance of this view.
        /// </summary>
        public SoundManagerComfortDetailsView()
        {
            this.InitializeComponent();
        }
    }
}
