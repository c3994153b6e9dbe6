/*
 * Code-behind for a GraphItemsPanel whose content is all in XAML; the constructor only loads that
 * markup.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    using global::ProFit.Application.FittingViews.Graphing;

    /// <summary>
    /// Interaction logic for InputStimulusCurves.xaml.cs
    /// </summary>
    public partial class InputStimulusCurves : GraphItemsPanel
    {
        public InputStimulusCurves()
        {
            InitializeComponent();
        }
    }
}
