namespace ProFit.Application.FittingViews.FittingGraphs
{
    using global::ProFit.Application.FittingViews.Graphing;

    /// <summary>
    /// Interaction logic for FrequencyTranslationSourceRegion.xaml.cs
    /// </summary>
    public partial class FrequencyTranslationSourceRegion : GraphItemsPanel
    {
        /// <summary>
        /// Builds the source region panel from its XAML.
        /// </summary>
        public FrequencyTranslationSourceRegion()
        {
            InitializeComponent();
        }
    }
}
