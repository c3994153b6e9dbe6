/*
 * Decides whether this side's volume control should act like a digital rotary and stores that in
 * the given boolean adjustment. The answer is true only when this side lacks a digital rotary
 * control and the other side has one.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public static class SetFunctionsLikeDigitalRotaryRule
    {
        public static void Apply(IAdjustment<bool> functionsLikeDigitalRotary, CircuitConfiguration thisSideHearingAidConfiguration,
            CircuitConfiguration otherSideHearingAidConfiguration)
        {
            functionsLikeDigitalRotary.Position = OnlyOtherSideSideSupportsDigitalRotary(thisSideHearingAidConfiguration, otherSideHearingAidConfiguration);
        }

        public static bool OnlyOtherSideSideSupportsDigitalRotary(CircuitConfiguration thisSideHearingAidConfiguration, 
            CircuitConfiguration otherSideHearingAidConfiguration)
        {
            // A null other-side configuration yields false through the null-conditional
            // comparison; this side's configuration must not be null.
            return thisSideHearingAidConfiguration.PhysicalVolumeControlType != PhysicalVolumeControlType.DigitalRotary &&
                   otherSideHearingAidConfiguration?.PhysicalVolumeControlType == PhysicalVolumeControlType.DigitalRotary;
        }
    }
}
