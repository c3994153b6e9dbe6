/*
 * Sets the automatic telephone response event adjustment from three inputs: the index adjustment,
 * whether memory is active ear-to-ear, and the device type fixed at construction. Apply writes
 * exactly one of four event values. During deserialization it does nothing, so a stored value is
 * kept as loaded.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation.Rules
{
    public class AutomaticTelephoneResponseEventDependsGmrMemoryIndexRule
    {
        /// <summary>
        /// Captured once at construction. A different device type needs a new rule instance. Unlike
        /// the other arguments, it is not null-checked, because it is a plain value.
        /// </summary>
        private readonly CrosDeviceType _crosDeviceType;
        private readonly IUserControlsFeature _userControlsFeature;
        private readonly IAdjustment<AutomaticTelephoneResponseEvent> _atrEventAdjustment;
        private readonly IReadOnlyAdjustment<int> _gmrIndexAdjustment;
        private readonly IReadOnlyAdjustment<bool> _gmrActiveE2E;

        public AutomaticTelephoneResponseEventDependsGmrMemoryIndexRule(
            CrosDeviceType crosDeviceType, 
            IUserControlsFeature userControlsFeature,
            IAdjustment<AutomaticTelephoneResponseEvent> atrEventAdjustment,
            IReadOnlyAdjustment<int> gmrIndexAdjustment,
            IReadOnlyAdjustment<bool> gmrActiveE2E)
        {
            _crosDeviceType = crosDeviceType;
            _userControlsFeature = userControlsFeature.ThrowIfNull(nameof(userControlsFeature));
            _atrEventAdjustment = atrEventAdjustment.ThrowIfNull(nameof(atrEventAdjustment));
            _gmrIndexAdjustment = gmrIndexAdjustment.ThrowIfNull(nameof(gmrIndexAdjustment));
            _gmrActiveE2E = gmrActiveE2E.ThrowIfNull(nameof(gmrActiveE2E));
        }

        /// <summary>
        /// Reads the current positions each time it is called, so the result reflects only the
        /// state at the moment of the call. No change events are involved.
        /// </summary>
        public void Apply(bool isDeserializing = false)
        {
            // Returning early keeps a loaded event value from being replaced by one derived from
            // adjustments that may not be fully restored yet.
            if (isDeserializing)
            {
                return;
            }

            // Any index of zero or below counts as no memory index. It selects
            // GiantMagnetoresistanceDisabled, whatever the device type or memory state.
            if (_gmrIndexAdjustment.Position > 0)
            {
                var memoryIsAssignedToE2E = _userControlsFeature.IsUserControlEarToEarSet(UserControlFunction.Memory);
                // Either source is enough. A memory user control set ear-to-ear makes memory
                // active even when the boolean adjustment is false.
                var isMemoryActive = memoryIsAssignedToE2E || _gmrActiveE2E.Position;

                // PiccoloCABridge always gets DoNothing once the index is positive, even with
                // memory active.
                if (_crosDeviceType == CrosDeviceType.PiccoloCABridge || !isMemoryActive)
                {
                    _atrEventAdjustment.Position = AutomaticTelephoneResponseEvent.DoNothing;
                    return;
                }

                // For example, Cros with active memory gives CrosMemorySync, and any other
                // non-bridge type gives MemorySync.
                _atrEventAdjustment.Position = _crosDeviceType == CrosDeviceType.Cros
                    ? AutomaticTelephoneResponseEvent.CrosMemorySync
                    : AutomaticTelephoneResponseEvent.MemorySync;
            }
            else
            {
                _atrEventAdjustment.Position = AutomaticTelephoneResponseEvent.GiantMagnetoresistanceDisabled;
            }
        }
    }
}
