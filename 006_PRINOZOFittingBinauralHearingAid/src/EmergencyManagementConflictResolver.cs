/*
 * Keeps the fall-detection settings consistent between the left and right aids.
 * ResolveAutomatically asks the manager to align the on/off switch, using a rule that picks the
 * side whose detection is off when only one aid has it on. It then applies a special rule to the
 * sensitivity that sets any mismatched pair to Normal on both aids.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.EmergencyManagement;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    public class EmergencyManagementConflictResolver : IBinauralAutomaticConflictResolver, IBinauralConflictResolverSupport
    {
        private readonly BinauralConflictManager _manager;

        public EmergencyManagementConflictResolver(BinauralConflictManager manager)
        {
            _manager = manager;
        }

        public void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice)
        {
            _manager.AutoResolveVhaAdjustmentPositions(GetMasterSideForFallDetectionEnabled, FallDetectionEnabled);
            _manager.AutoResolveVhaAdjustmentPositionsBySpecialRule(ResolveFallDetectionSensitivity, FallDetectionSensitivityAdjustment, sideToCopyIntoFirstFitDevice);
        }

        /// <summary>
        /// Unlike the contextual-UI rule, this returns the side that is off: left off and right on
        /// gives Left, right off and left on gives Right, otherwise the enum's default value.
        /// </summary>
        private static Side GetMasterSideForFallDetectionEnabled(IAdjustment<bool> leftAdjustment, IAdjustment<bool> rightAdjustment)
        {
            if (!leftAdjustment.Position && rightAdjustment.Position)
            {
                return Side.Left;
            }
            else if (!rightAdjustment.Position && leftAdjustment.Position)
            {
                return Side.Right;
            }
            return default(Side);
        }

        private static void ResolveFallDetectionSensitivity(IAdjustment<FallDetectionSensitivity> leftAdjustment, IAdjustment<FallDetectionSensitivity> rightAdjustment, Side? masterSide)
        {
            // The master side is not used; any mismatch resets both aids to Normal. Example: two
            // different enabled sensitivities both become Normal.
            if (!(leftAdjustment.Position == rightAdjustment.Position))
            {
                // If either adjustment is disabled, both are enabled for the write and then both
                // are left disabled, including one that was enabled before.
                if (!leftAdjustment.Enabled || !rightAdjustment.Enabled)
                {
                    leftAdjustment.Enabled = true;
                    rightAdjustment.Enabled = true;
                    leftAdjustment.Position = FallDetectionSensitivity.Normal;
                    rightAdjustment.Position = FallDetectionSensitivity.Normal;
                    leftAdjustment.Enabled = false;
                    rightAdjustment.Enabled = false;
                }
                else
                {
                    leftAdjustment.Position = FallDetectionSensitivity.Normal;
                    rightAdjustment.Position = FallDetectionSensitivity.Normal;
                }
            }
        }

        public bool IsConflictResolverSupportedBinaurally()
        {
            // Both aids need the emergency-management component for this resolver to apply.
            return _manager.LeftAid.IsComponentSupported<IEmergencyManagementFeature>() && _manager.RightAid.IsComponentSupported<IEmergencyManagementFeature>();
        }

        private static IAdjustment<bool> FallDetectionEnabled(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IEmergencyManagementFeature>()?.IsFallDetectionEnabled;
        }

        private static IAdjustment<FallDetectionSensitivity> FallDetectionSensitivityAdjustment(IVirtualHearingAid aid)
        {
            // Null when the aid has no emergency-management component.
            return aid.GetComponent<IEmergencyManagementFeature>()?.FallDetectionSensitivity;
        }
    }
}
