namespace ProFit.Application.FittingViews.FittingGraphs
{
    using global::ProFit.Application.FittingViews.Graphing;

    /// <summary>
    /// Interaction logic for FrequencyTranslationTargetRegion.xaml.cs
    /// </summary>
    public partial class FrequencyTranslationTargetRegion : GraphItemsPanel
    {
        /// <summary>
        /// Builds the target region panel from its XAML.
        /// </summary>
        public FrequencyTranslationTargetRegion()
        {
            InitializeComponent();
        }
    }
}
