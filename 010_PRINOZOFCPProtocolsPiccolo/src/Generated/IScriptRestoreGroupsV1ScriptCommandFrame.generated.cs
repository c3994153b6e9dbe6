/*
 * Defines a script restore groups frame, read as a group id, a group offset and its raw bytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Collections.Generic;
    using Common.Parameters.LogicalModel.Attributes;
    using Common.Parameters.MemoryModel;
    using DataParams;
    using Piccolo.Commands;

    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.ScriptRestoreGroupsV1)]
    public interface IScriptRestoreGroupsV1ScriptCommandFrame
    {
        ushort GroupId { get; }

        /// <summary>
        /// GroupOffset is a uint while GroupId is a ushort, so an id tops out at 65,535 and an
        /// offset at 4,294,967,295.
        /// </summary>
        uint GroupOffset { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
