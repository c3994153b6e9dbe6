using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// Rule for mirroring VR indication changes between binaural sides for volume control, tinnitus, balance and accessory indicators.
    /// The same functionality needed in case of memory indicator is in IndicatorStyleMirrorOrSetDefaultRule.
    /// </summary>
    public class IndicatorStyleMirrorRuleForNonMemoryIndicator: IIndicatorStyleMirrorRule
    {
        /// <summary>Helper rule</summary>
        private readonly IAdjustmentPositionDependencyRule<IndicatorStyle, IndicatorStyle> _baseRule;

        /// <summary>
        /// True if is within Apply method.
        /// Used by other classes to detect when they should ignore events (e.g. LocalizationService) related to mirroring.
        /// </summary>
        public bool IsIndicatorStyleMirrorRunning { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mirrorChangesSuppressor">Helper class for disallowing executing certain functionality that depends on changes that are result of executing MirrorPositionRule.</param>
        public IndicatorStyleMirrorRuleForNonMemoryIndicator(IMirrorChangesSuppressor mirrorChangesSuppressor)
        {

            // Deserialization is ignored here for every non-memory indicator, so loaded styles are
            // never overwritten by the other side.
            _baseRule =
                new MirrorPositionRule<IndicatorStyle>(mirrorChangesSuppressor)
                    .IgnoreWhenDeserializing()
                    .IgnoreWhenAffectedAdjustmentDisabled();
        }

        /// <summary> Applies the rule. </summary>
        /// <param name="changingAdjustment"> Adjustment which has new position. </param>
        /// <param name="positionChangeInfo"> Event args with info about position change. </param>
        /// <param name="affectedAdjustment"> Adjustment affected by position change. </param>
        public void Apply(IReadOnlyAdjustment<IndicatorStyle> changingAdjustment, PositionChangedEventArgs<IndicatorStyle> positionChangeInfo, IAdjustment<IndicatorStyle> affectedAdjustment)
        {
            // The flag is set before the try block; a plain assignment cannot throw, so finally
            // always pairs with it.
            IsIndicatorStyleMirrorRunning = true;
            try
            {
                _baseRule.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
            }
            finally
            {
                // It is reset even if mirroring throws, so listeners do not stay muted.
                IsIndicatorStyleMirrorRunning = false;
            }
        }
    }
}
