/*
 * Keeps a boolean adjustment in step with an environment adjustment. Whenever the environment
 * changes, Apply enables the boolean unless the environment is Disabled. Outside deserialization,
 * or while a preset movement is running, it also sets the boolean to true for a fixed environment
 * and to false for Disabled or automatic ones. When SetOtherSide has supplied the opposite side's
 * features, the same position is pushed to that side's IsPresetFourInRotation unless mirror
 * changes are suppressed. After ClearOtherSide no mirroring happens, and an Automatic or
 * AutomaticOffset environment type no longer counts as automatic on its own.
 */
namespace PRINOZO.VirtualFitting.Features.PresetEnabled.Implementation
{
    using global::System;
    using global::PRINOZO.VirtualFitting.ComponentFramework.Data;
    using global::PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using global::PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
    using global::PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
    using global::PRINOZO.VirtualFitting.Features.Environments;
    using global::PRINOZO.VirtualFitting.Features.Framework;
    using global::PRINOZO.Common.Extensions.System;
    
    public class IsPresetFourInRotationDependsOnPresetFourEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, bool>
    {
        private readonly IPresetEnabledFeature _presetEnabledFeature;
        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;
        /// <summary>
        /// Both other-side fields stay null until SetOtherSide and again after ClearOtherSide; each
        /// read is guarded by a null check, so a one-sided setup simply skips mirroring.
        /// </summary>
        private IEnvironmentsFeature _otherSideEnvironmentsFeature;
        private IPresetEnabledFeature _otherSidePresetEnabledFeature;
        
        public IsPresetFourInRotationDependsOnPresetFourEnvironmentRule(IPresetEnabledFeature presetEnabledFeature, IMirrorChangesSuppressor mirrorChangesSuppressor)
        {
            _presetEnabledFeature = presetEnabledFeature;
            _mirrorChangesSuppressor = mirrorChangesSuppressor;
        }
    
        public void SetOtherSide(IPresetEnabledFeature otherSidePresetEnabledFeature, IEnvironmentsFeature otherSideEnvironmentsFeature)
        {
            _otherSidePresetEnabledFeature = otherSidePresetEnabledFeature;
            _otherSideEnvironmentsFeature = otherSideEnvironmentsFeature;
        }
    
        public void ClearOtherSide()
        {
            _otherSidePresetEnabledFeature = null;
            _otherSideEnvironmentsFeature = null;
        }
        
        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
    
            var environmentAdjustment = changingAdjustment;
            var isPresetFourInRotationEnableState = environmentAdjustment.Position;
            
            // Enabled is updated on every call, including during deserialization, whereas the
            // position below is only rewritten for live changes or preset movements.
            UpdateEnabledState(isPresetFourInRotationEnableState, affectedAdjustment);
            
            // While deserializing, the loaded position is kept; the exception is a preset movement
            // in progress, which is detected only if the preset-enabled feature also implements
            // IPresetMovementListener.
            if (positionChangeInfo.IsDeserializing == false || (_presetEnabledFeature as IPresetMovementListener)?.IsPresetMovementInProgress == true)
            {
                UpdatePosition(isPresetFourInRotationEnableState, affectedAdjustment, _otherSideEnvironmentsFeature);
                // The comparison runs after this side's position was rewritten, so the other side
                // is touched only when it is enabled and now disagrees with the new value.
                if (_mirrorChangesSuppressor.AreMirrorChangesSuppressed == false &&
                    _otherSidePresetEnabledFeature?.IsPresetFourInRotation?.Enabled == true && _otherSidePresetEnabledFeature.IsPresetFourInRotation.Position != affectedAdjustment.Position)
                {
                    // The other side is set from this side's environment, not its own, using the
                    // same other-side environments feature for the automatic check.
                    UpdatePosition(isPresetFourInRotationEnableState, _otherSidePresetEnabledFeature.IsPresetFourInRotation, _otherSideEnvironmentsFeature);
                }
            }
        }
        
        /// <summary>
        /// Example: a fixed, non-automatic environment gives true, and Disabled gives false.
        /// SetPositionEvenIfDisabled lets the position still be written when UpdateEnabledState has
        /// just disabled the adjustment for a Disabled environment.
        /// </summary>
        public static void UpdatePosition(EnvironmentName environment, IAdjustment<bool> isPresetFourInRotationAdjustment, IEnvironmentsFeature otherSideEnvironmentsFeature)
        {
            if (environment.Equals(EnvironmentName.Disabled) || IsAutomaticOrOffset(environment, otherSideEnvironmentsFeature))
            {
                isPresetFourInRotationAdjustment.SetPositionEvenIfDisabled(false);
            }
            else
            {
                isPresetFourInRotationAdjustment.SetPositionEvenIfDisabled(true);
            }
        }
  
        private static void UpdateEnabledState(EnvironmentName environment, IAdjustment<bool> isPresetFourInRotationAdjustment)
        {
            isPresetFourInRotationAdjustment.Enabled = environment.Equals(EnvironmentName.Disabled) == false; 
        }
        
        /// <summary>
        /// Returns true when the environment itself is automatic. An environment of type Automatic
        /// or AutomaticOffset that is not itself automatic counts as automatic only if the other
        /// side's FeaturePresets[3] environment is automatic; with no other side it counts as not
        /// automatic.
        /// </summary>
        private static bool IsAutomaticOrOffset(EnvironmentName environment, IEnvironmentsFeature otherSideEnvironmentsFeature)
        {
            if (environment.IsAutomaticEnvironment)
            {
                return true;
            }
            
            if (environment.EnvironmentType == EnvironmentType.Automatic || environment.EnvironmentType == EnvironmentType.AutomaticOffset)
            {
                // Index 3 is read without a bounds check, so the other side's FeaturePresets must
                // hold at least four entries.
                bool? otherSideIsAutomatic = otherSideEnvironmentsFeature?.FeaturePresets[3].Environment.Position.IsAutomaticEnvironment;
                return otherSideIsAutomatic ?? false;
            }

            return false; 
        }
    }
}
