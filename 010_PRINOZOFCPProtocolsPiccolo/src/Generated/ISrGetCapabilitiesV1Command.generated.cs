/*
 * Describes the SR capabilities query, which returns the reported capabilities as a set of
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.SrGetCapabilities)]
    [ParameterProvider(SrParameterNames.GetCapabilities, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface ISrGetCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// This has the same shape as IRicGetCapabilitiesV1Command but registers under
        /// SrParameterNames.GetCapabilities. An ISet&lt;int&gt; holds each value once, so repeated
        /// values cannot appear in the result.
        /// </summary>
        Task<System.Collections.Generic.ISet<int>> GetCapabilitiesAsync();
        IPiccoloCommand<System.Collections.Generic.ISet<int>> CreateCommand();
    }
}
