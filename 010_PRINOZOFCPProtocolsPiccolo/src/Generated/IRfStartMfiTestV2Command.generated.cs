/*
 * Describes the V2 command that starts the Mfi test. It takes no arguments, so every request built
 * from it is the same.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartMfiTestV2)]
    [ParameterProvider(RfParameterNames.StartMfiTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartMfiTestV2Command : IIsSupportedCommand
    {
        /// <summary>
        /// Awaiting signals completion only. CreateCommand supplies the IPiccoloCommand for callers
        /// that need the command object rather than an awaited call.
        /// </summary>
        Task StartMfiTestAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
