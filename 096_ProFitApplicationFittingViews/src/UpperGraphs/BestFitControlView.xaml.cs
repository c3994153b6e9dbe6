/*
 * Code-behind for the best-fit XAML control, which only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    public partial class BestFitControlView : UserControl
    {
        #region Constructors
        public BestFitControlView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
