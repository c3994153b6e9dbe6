/*
 * Describes the command that starts an LE advertisement override test with a single uint
 * advertising interval.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartLeAdvertisementOverrideTest)]
    [ParameterProvider(RfParameterNames.StartLeAdvertisementOverrideTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartLeAdvertisementOverrideTestV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// As far as this signature goes, advInterval spans the full uint range, 0 to
        /// 4,294,967,295. The call completes without a result, and CreateCommand returns an
        /// IPiccoloCommand typed with INullResponse.
        /// </summary>
        Task StartLeAdvertisementOverrideTestAsync(uint advInterval);
        IPiccoloCommand<INullResponse> CreateCommand(uint advInterval);
    }
}
