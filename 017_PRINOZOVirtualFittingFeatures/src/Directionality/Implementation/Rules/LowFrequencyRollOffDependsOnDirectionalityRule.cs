using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System;
using System.Globalization;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
    /// <summary>
    /// This adjustment position dependent rule enables / disables the low frequency roll off feature based
    /// on the directionality mode adjustment.
    /// </summary>
    public class LowFrequencyRollOffDependsOnDirectionalityRule : IAdjustmentPositionDependencyRule<DirectionalityMode, LowFrequencyRollOffMode>
    {
        private static LowFrequencyRollOffDependsOnDirectionalityRule _common;

        /// <summary>
        /// The rule depends on no state or data at all. The common instance is therefore immutable and can be
        /// shared.
        /// </summary>
        public static LowFrequencyRollOffDependsOnDirectionalityRule Common => ThreadSafe.LazyInit(ref _common, () => new LowFrequencyRollOffDependsOnDirectionalityRule());

        /// <summary>
        /// The constructor is private, so only the shared Common instance exists. This works
        /// because the rule holds no state.
        /// </summary>
        private LowFrequencyRollOffDependsOnDirectionalityRule()
        {
        }

        /// <summary>
        /// When the directionality changes:
        /// - If directionality mode is set to Omni, then low frequency roll off will be disabled on all positions.
        /// - If directionality mode is set to Directional or Dynamic, then low frequency roll off will be enabled for
        /// all positions and user can now select the desired low frequency roll off mode for experiment.
        /// </summary>
        /// <param name="changingAdjustment">Directionality mode adjustment</param>
        /// <param name="positionChangeInfo">Old and new position for the position changed</param>
        /// <param name="affectedAdjustment">Low frequency roll off adjustment</param>
        public void Apply(IReadOnlyAdjustment<DirectionalityMode> changingAdjustment, PositionChangedEventArgs<DirectionalityMode> positionChangeInfo, IAdjustment<LowFrequencyRollOffMode> affectedAdjustment)
        {
            var directionalityAdjustment = changingAdjustment;
            var lowFrequencyRollOffAdjustment = affectedAdjustment;
            // Off is left out of this list because Off has to stay selectable in every
            // directionality mode, since Omni forces the position to Off.
            var lowFrequencyRollOffModeExceptOffMode = lowFrequencyRollOffAdjustment.PositionMap.OrderedPositions.Where(mode => !mode.Equals(LowFrequencyRollOffMode.Off)).AsReadOnlyList();
            var directionalityMode = directionalityAdjustment.Position;

            switch (directionalityMode)
            {
                // Omni disables every roll-off position except Off and locks the adjustment at
                // Off. Off itself is never disabled, so the forced position always stays valid.
                case var mode when mode == DirectionalityMode.Omni:
                    foreach (var directionalityLowFrequencyRollOff in lowFrequencyRollOffModeExceptOffMode)
                    {
                        lowFrequencyRollOffAdjustment.PositionMap[directionalityLowFrequencyRollOff].Enabled = false;
                    }

                    // The position is set to Off before the adjustment is disabled, so the change
                    // to Off is applied while the adjustment can still change.
                    lowFrequencyRollOffAdjustment.Position = LowFrequencyRollOffMode.Off;
                    lowFrequencyRollOffAdjustment.Enabled = false;
                    break;

                // The adjustment is enabled before its positions are re-enabled. The current
                // position is left unchanged, so after leaving Omni it stays at Off until the user
                // picks another mode.
                case var mode when directionalityMode.IsAnyOf(DirectionalityMode.Directional, DirectionalityMode.Dynamic):
                    lowFrequencyRollOffAdjustment.Enabled = true;

                    foreach (var directionalityLowFrequencyRollOff in lowFrequencyRollOffModeExceptOffMode)
                    {
                        lowFrequencyRollOffAdjustment.PositionMap[directionalityLowFrequencyRollOff].Enabled = true;
                    }
                    break;

                default:
                    // Any directionality mode other than Omni, Directional or Dynamic is a
                    // configuration the rule cannot map, so it fails loudly instead of leaving
                    // roll-off in an unknown state.
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Directionality mode {0} is not supported", directionalityMode));
            }
        }
    }
}
