/*
 * Describes the command that writes a MAC address, choosing its kind with RfMacAddressTypesV1 and
 * passing the address as a byte list.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Common.Parameters.LogicalModel;
    using Common.Parameters.LogicalModel.Attributes;
    using Common.Parameters.MemoryModel;
    using DataParams;
    using Piccolo.Attributes;
    using Piccolo.Commands;

    [PiccoloExtension]
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfWriteMacAddress)]
    [ParameterProvider(RfParameterNames.WriteMacAddress, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfWriteMacAddressV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// As far as the type goes, data is a read-only byte list of any length. The signature
        /// fixes no size for it, and the types also accept an empty list.
        /// </summary>
        Task WriteMacAddressAsync(RfMacAddressTypesV1 type, IReadOnlyList<byte> data);
        IPiccoloCommand<INullResponse> CreateCommand(RfMacAddressTypesV1 type, IReadOnlyList<byte> data);
    }
}
