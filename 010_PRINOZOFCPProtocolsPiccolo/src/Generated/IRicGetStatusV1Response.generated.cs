/*
 * Defines the decoded RIC status reply: a ready flag, a detection flag and three error flags, each
 * a bool, plus the raw bytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Collections.Generic;
    using Common.Parameters.LogicalModel.Attributes;
    using Common.Parameters.MemoryModel;
    using DataParams;
    using Piccolo.Commands;

    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RicGetStatusV1)]
    public interface IRicGetStatusV1Response
    {
        bool Ready { get; }

        bool NvmError { get; }

        bool RicDetected { get; }

        bool OpticalSensorError { get; }

        bool TemperatureSensorError { get; }

        /// <summary>
        /// Returns the reply as a read-only byte list alongside the bool properties above.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
