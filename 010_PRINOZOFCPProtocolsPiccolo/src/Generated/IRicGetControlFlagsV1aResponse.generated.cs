/*
 * Defines the decoded V1a RIC control flags reply as two bools plus the raw bytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Collections.Generic;
    using Common.Parameters.LogicalModel.Attributes;
    using Common.Parameters.MemoryModel;
    using DataParams;
    using Piccolo.Commands;

    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RicGetControlsV1a)]
    public interface IRicGetControlFlagsV1aResponse
    {
        bool InhibitKeywordCheck { get; }

        /// <summary>
        /// This is a bool where the V1 response has a byte Force, so it can only be read as on or
        /// off.
        /// </summary>
        bool ForcePolling { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
