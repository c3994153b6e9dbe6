/*
 * Code-behind for the clear-side dialog; it only loads the XAML-defined content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization.ClearTalnomexBasedModeling {
    public partial class ClearTalnomexBasedAcousticModelingView : UserControl {

        public ClearTalnomexBasedAcousticModelingView() {
            InitializeComponent();
        }
    }
}
