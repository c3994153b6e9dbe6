using System;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.PresetMovement
{
    /// <summary>
    /// Provides an interface to move a preset from one stream to another,
    /// including internal device programs as well as cross-device/external
    /// source and destination hearing aids.
    /// </summary>
    public interface IPresetMovementService : IVirtualFittingService
    {
        /// <summary>
        /// Copies a remote preset to the target stream using any applicable sub processes.
        /// </summary>
        /// <param name="fromPreset">The source preset instance.</param>
        /// <param name="toPreset">The destination preset instance.</param>
        /// <param name="binauralSyncKey">Indicates the current binaural sequence to preserve.</param>
        void CopyTo(int fromPreset, int toPreset, Guid? binauralSyncKey = null);

        /// <summary>
        /// Moves a remote preset to the target stream using any applicable sub processes.
        /// </summary>
        /// <param name="fromPreset">The source preset instance.</param>
        /// <param name="toPreset">The destination preset instance.</param>
        /// <param name="binauralSyncKey">Indicates the current binaural sequence to preserve.</param>
        void MoveTo(int fromPreset, int toPreset, Guid? binauralSyncKey = null);

        /// <summary>
        /// Copies only the appropriate preset parameters from another hearing aid.
        /// </summary>
        /// <param name="sourceHearingAid">The source hearing aid from which to copy.</param>
        /// <param name="presetIndex">The target preset instance to be populated with data.</param>
        void CopyFromExternalDevice(IVirtualHearingAid sourceHearingAid, int presetIndex);

        /// <summary>
        /// Validates the external device state to ensure it's valid for a cross-device transfer.
        /// </summary>
        /// <param name="sourceHearingAid">The device which to validate as the source of a cross-device move operation.</param>
        /// <param name="errorMessageKey">An error key containing an error message defined in PRINOZO.VirtualFitting.Services resource files.</param>
        /// <returns>A value indicating whether the external device state is not ok for cross-device preset movement.</returns>
        bool ValidateBeforeCrossDeviceCopy(IVirtualHearingAid sourceHearingAid, out PRINOZO.Resources.DORMEREX2StringKeys errorMessageKey);
    }
}
