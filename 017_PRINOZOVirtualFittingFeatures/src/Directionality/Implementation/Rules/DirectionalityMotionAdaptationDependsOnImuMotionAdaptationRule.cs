/*
 * Derives the motion adaptation flag from the directionality mode and the IMU motion adaptation
 * flag. Apply overwrites the motion adaptation position each time, so it must be called again
 * after either input changes to keep the result current.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Directionality.Implementation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
    public class DirectionalityMotionAdaptationDependsOnImuMotionAdaptationRule
    {
        private readonly IAdjustment<DirectionalityMode> _directionalityModeAdjustment;
        private readonly IAdjustment<bool> _motionAdaptationAdjustment;
        private readonly IAdjustment<bool> _imuMotionAdaptationAdjustment;

        public DirectionalityMotionAdaptationDependsOnImuMotionAdaptationRule(
            IAdjustment<DirectionalityMode> directionalityModeAdjustment,
            IAdjustment<bool> motionAdaptationAdjustment,
            IAdjustment<bool> imuMotionAdaptationAdjustment)
        {
            // All three adjustments are required; a null argument fails here rather than in Apply.
            _directionalityModeAdjustment = directionalityModeAdjustment.ThrowIfNull(nameof(directionalityModeAdjustment));
            _motionAdaptationAdjustment = motionAdaptationAdjustment.ThrowIfNull(nameof(motionAdaptationAdjustment));
            _imuMotionAdaptationAdjustment = imuMotionAdaptationAdjustment.ThrowIfNull(nameof(imuMotionAdaptationAdjustment));
        }

        public void Apply()
        {
            // Example: Dynamic with IMU on gives true; Adaptive with IMU off gives false; Omni or
            // Directional gives false whatever the IMU flag holds.
            var imuMotionAdaptationOn = (_directionalityModeAdjustment.Position == DirectionalityMode.Dynamic || _directionalityModeAdjustment.Position == DirectionalityMode.Adaptive) && _imuMotionAdaptationAdjustment.Position;
            _motionAdaptationAdjustment.Position = imuMotionAdaptationOn;
        }
    }
}
