/*
 * Drives the manual emergency toggle from a user control's function change: a switch to
 * HearingEmergency turns it on, a switch away from HearingEmergency turns it off, and other
 * changes leave it alone.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.EmergencyManagement.Implementation.Rules
{
    public static class ManualEmergencyDependsOnUserControlsRule
    {
        public static void Apply(IAdjustment<bool> isManualEmergencyManagementEnabled, UserControlFunctionType oldUserControlFunctionType, UserControlFunctionType newUserControlFunctionType)
        {
            isManualEmergencyManagementEnabled.ThrowIfNull(nameof(isManualEmergencyManagementEnabled));

            // The new type is tested first, so when old and new are both HearingEmergency the
            // toggle is set to true, not false.
            if (newUserControlFunctionType == UserControlFunctionType.HearingEmergency)
            {
                isManualEmergencyManagementEnabled.Position = true;
                return;
            }

            if (oldUserControlFunctionType == UserControlFunctionType.HearingEmergency)
            {
                isManualEmergencyManagementEnabled.Position = false;
            }
        }
    }
}
