/*
 * Code-behind for a GraphItemsPanel whose content comes from XAML; the constructor only loads that
 * markup.
 */
using ProFit.Application.FittingViews.Graphing;
using System.Windows;


namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for AutoAccCompleteCurves.xaml
    /// </summary>
    public partial class AutoAccCompleteCurves : GraphItemsPanel
    {
        #region Construction

        public AutoAccCompleteCurves()
        {
            InitializeComponent();
        }

        #endregion
    }
}
