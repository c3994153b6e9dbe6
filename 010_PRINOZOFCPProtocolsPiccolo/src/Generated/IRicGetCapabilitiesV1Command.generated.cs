/*
 * Describes the RIC capabilities query, which returns the reported capabilities as a set of
 * integers.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Threading.Tasks;
    using Common.Parameters.LogicalModel;
    using Common.Parameters.LogicalModel.Attributes;
    using Common.Parameters.MemoryModel;
    using DataParams;
    using Piccolo.Attributes;
    using Piccolo.Commands;

    [PiccoloExtension]
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RicGetCapabilities)]
    [ParameterProvider(RicParameterNames.GetCapabilities, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicGetCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The result is an ISet&lt;int&gt;, so duplicate values collapse and order is not part of
        /// the result. CreateCommand is typed with the same set.
        /// </summary>
        Task<System.Collections.Generic.ISet<int>> GetCapabilitiesAsync();
        IPiccoloCommand<System.Collections.Generic.ISet<int>> CreateCommand();
    }
}
