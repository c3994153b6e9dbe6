/*
 * Code-behind that only loads the XAML layout for the conflict-resolution dialog.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FittingFormulaConflict
{
    public partial class FittingFormulaConflictResolutionView : UserControl
    {
        public FittingFormulaConflictResolutionView()
        {
            InitializeComponent();
        }
    }
}
