/*
 * Ties the modulation adjustment to the stimulus mode: when the mode is Off, modulation is
 * disabled, and for any other mode it is enabled again.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    public class RateOfModulationDependsOnTinnitusStimulusModeRule : 
        IAdjustmentPositionDependencyRule<TinnitusStimulusMode, TinnitusModulation>
    {
        private static RateOfModulationDependsOnTinnitusStimulusModeRule _common;
        /// <summary>
        /// Lazily creates one shared instance. The implicit public constructor still allows other
        /// instances.
        /// </summary>
        public static RateOfModulationDependsOnTinnitusStimulusModeRule Common
        {
            get { return ThreadSafe.LazyInit(ref _common, () => new RateOfModulationDependsOnTinnitusStimulusModeRule()); }
        }

        public void Apply(IReadOnlyAdjustment<TinnitusStimulusMode> changingAdjustment,
            PositionChangedEventArgs<TinnitusStimulusMode> positionChangeInfo, IAdjustment<TinnitusModulation> affectedAdjustment)
        {
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
            IReadOnlyAdjustment<TinnitusStimulusMode> changing = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            IAdjustment<TinnitusModulation> affected = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (changing.Position == TinnitusStimulusMode.Off)
            {
                // While loading, only the enabled flag is cleared so the deserialized modulation
                // is kept. Otherwise modulation is forced to Off and then disabled.
                if (positionChangeInfo.IsDeserializing)
                {
                    affected.Enabled = false;
                    return;
                }
                
                affected.ForcePositionAndDisable(TinnitusModulation.Off);
            }
            else
            {
                // Enabling does not change the position, so modulation stays Off until set again.
                affected.Enabled = true;
            }
        }
    }
}
