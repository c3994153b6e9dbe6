using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// Handles mirroring of the Enabled adjustment of the settings of Volume or Memory indicators.
    /// Mirrors pre-cue enabled only when indicator style mirroring is not running on either side.
    /// </summary>
    public class IndicatorPreCueEnabledMirrorRule : IAdjustmentPositionDependencyRule<bool, bool>
    {
        /// <summary>
        /// Helper
        /// </summary>
        private readonly IAdjustmentPositionDependencyRule<bool, bool> _baseRule;

        /// <summary>
        /// Indicators feature
        /// </summary>
        private readonly IIndicatorsFeatureInternal _thisSideIndicatorsFeature;
        
        /// <summary>
        /// Other side indicators feature
        /// </summary>
        private readonly IIndicatorsFeatureInternal _otherSideIndicatorsFeature;

        /// <summary>
        /// Indicator that is changed in currently running adjustment.
        /// </summary>
        private readonly IndicatorKey _indicatorKey;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="thisSideIndicatorsFeature">Top-tier class for handling indicators</param>
        /// <param name="otherSideIndicatorsFeature">Top-tier class for handling indicators</param>
        /// <param name="indicatorKey">Key of an indicator which enabled position was changed</param>
        /// <param name="mirrorChangesSuppressor">Helper class for disallowing executing certain functionality that depends on changes that are result of executing MirrorPositionRule.</param>
        public IndicatorPreCueEnabledMirrorRule(IIndicatorsFeatureInternal thisSideIndicatorsFeature, IIndicatorsFeatureInternal otherSideIndicatorsFeature, IndicatorKey indicatorKey, IMirrorChangesSuppressor mirrorChangesSuppressor)
        {
            // Only this base rule skips deserialization and disabled targets; the style checks in
            // Apply run before it and do not depend on these filters.
            _baseRule =
                new MirrorPositionRule<bool>(mirrorChangesSuppressor)
                    .IgnoreWhenDeserializing()
                    .IgnoreWhenAffectedAdjustmentDisabled();
            _thisSideIndicatorsFeature = thisSideIndicatorsFeature;
            _otherSideIndicatorsFeature = otherSideIndicatorsFeature;
            _indicatorKey = indicatorKey;
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        /// <param name="changingAdjustment">Adjustment which has new position.</param>
        /// <param name="positionChangeInfo">Event args with info about position change.</param>
        /// <param name="affectedAdjustment">Adjustment affected by position change.</param>
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            // Without a key there is nothing to ask the style mirror about, so nothing is mirrored
            // at all.
            if (_indicatorKey != null)
            {
                // A null feature counts as "not running", so mirroring proceeds when a side has no
                // indicators feature.
                if (_thisSideIndicatorsFeature?.IsIndicatorStyleMirrorRunning(_indicatorKey) != true)
                {
                    // Both sides are checked because a style mirror started from either aid may
                    // itself change pre-cue enabled; mirroring it again here would feed back into
                    // the side that is being mirrored.
                    if (_otherSideIndicatorsFeature?.IsIndicatorStyleMirrorRunning(_indicatorKey) != true)
                    {
                        // Reached only when neither side reports a style mirror in progress for
                        // this indicator.
                        _baseRule.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
                    }
                }
            }
        }
    }
}
