/*
 * Code-behind for a GraphItemsPanel whose elements are defined in XAML; the constructor only loads
 * that markup.
 */
using System.Windows;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for AudiometerElements.xaml
    /// </summary>
    public partial class AudiometerElements : GraphItemsPanel
    {
        #region Construction

        public AudiometerElements()
        { 
            InitializeComponent();
        }

        #endregion
    }
}
