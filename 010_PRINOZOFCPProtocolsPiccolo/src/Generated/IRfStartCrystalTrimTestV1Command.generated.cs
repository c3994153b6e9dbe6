/*
 * Describes the command that starts a crystal trim test, driven by a single bool named trim.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartCrystalTrimTest)]
    [ParameterProvider(RfParameterNames.StartCrystalTrimTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartCrystalTrimTestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// This completes without a value. CreateCommand builds the same request with response type
        /// INullResponse, so a caller using the command object gets no payload either.
        /// </summary>
        Task StartCrystalTrimTestAsync(bool trim);
        IPiccoloCommand<INullResponse> CreateCommand(bool trim);
    }
}
