/*
 * Defines the decoded V1 RIC control flags reply as a bool, a byte and the raw bytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Collections.Generic;
    using Common.Parameters.LogicalModel.Attributes;
    using Common.Parameters.MemoryModel;
    using DataParams;
    using Piccolo.Commands;

    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RicGetControlsV1)]
    public interface IRicGetControlFlagsV1Response
    {
        bool InhibitKeywordCheck { get; }

        /// <summary>
        /// Force is a whole byte here, whereas the V1a response exposes a bool ForcePolling in its
        /// place.
        /// </summary>
        byte Force { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
