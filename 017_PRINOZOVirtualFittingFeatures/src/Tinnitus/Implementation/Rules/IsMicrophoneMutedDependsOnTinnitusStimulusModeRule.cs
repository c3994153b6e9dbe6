/*
 * Ties the microphone-muted flag to the stimulus mode. When the mode is Off the flag is disabled;
 * for any other mode it is enabled again.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    public class IsMicrophoneMutedDependsOnTinnitusStimulusModeRule : IAdjustmentPositionDependencyRule<TinnitusStimulusMode, bool>
    {
        public void Apply(IReadOnlyAdjustment<TinnitusStimulusMode> changingAdjustment, 
            PositionChangedEventArgs<TinnitusStimulusMode> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
            IReadOnlyAdjustment<TinnitusStimulusMode> changing = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            IAdjustment<bool> affected = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (changing.Position == TinnitusStimulusMode.Off)
            {
                // While loading, only the enabled flag is cleared, so the deserialized position is
                // kept.
                if (positionChangeInfo.IsDeserializing)
                {
                    affected.Enabled = false;
                    return;
                }
                
                // Outside loading, the flag is also driven to false (not muted) before being
                // disabled.
                affected.ForcePositionAndDisable(false);
            }
            else
            {
                // Re-enabling restores no earlier position; the value left by the forced disable
                // remains.
                affected.Enabled = true;
            }
        }
    }
}
