/*
 * Bundles one binaural option adjustment view model with the display name, automation identifier
 * and tooltip text for a single feature entry. Every value is set once in the constructor and
 * afterwards only read. The subclass below sets a fixed empty tooltip by passing string.Empty to
 * the base constructor.
 */
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.HearingAidTest
{
    /// <summary>
    /// This class specifies all values for one Adaptive feature which is showed on Adaptive screen like (Stabalize Music,Wind Reduction etc.).
    /// </summary>
    public class AdaptiveFeature
    {
        public AdaptiveFeature(BinauralOptionAdjustmentCompositeViewModel adjVM, string displayName, string automationID, string tooltip)
        {
            BinauralAdjustment = adjVM;
            DisplayName = displayName;
            AutomationID = automationID;
            Tooltip = tooltip;
        }

        public BinauralOptionAdjustmentCompositeViewModel BinauralAdjustment
        {
            get;
            // The private setter means only this class can replace the adjustment; in the code
            // here it is assigned only in the constructor.
            private set;
        }

        public string DisplayName { get; }

        public string AutomationID { get; }

        public string Tooltip { get; }
    }

    public class AdaptiveFeatureWithSelectionBasedToolTip : AdaptiveFeature
    {
        public AdaptiveFeatureWithSelectionBasedToolTip(BinauralOptionAdjustmentCompositeViewModel adjVM, string displayName, string automationID)
            : base(adjVM, displayName, automationID, string.Empty)
        {
        }
    }
}
