/*
 * Code-behind for a GraphItemsPanel whose content is defined entirely in its XAML; the constructor
 * only loads that markup.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    using global::ProFit.Application.FittingViews.Graphing;
    using System.Windows;

    /// <summary>
    /// Interaction logic for AutomatedTestingControls.xaml.cs
    /// </summary>
    public partial class AutomatedTestingControls : GraphItemsPanel
    {
        public AutomatedTestingControls()
        {
            InitializeComponent();
        }
    }
}
