/*
 * Describes the V2 command that stops an end-to-end test, with no arguments and no result.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStopE2eTestV2)]
    [ParameterProvider(RfParameterNames.StopE2eTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStopE2eTestV2Command : IIsSupportedCommand
    {
        /// <summary>
        /// Awaiting signals completion only. CreateCommand gives the same request as an
        /// IPiccoloCommand typed with INullResponse.
        /// </summary>
        Task StopE2eTestAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
