/*
 * Describes the generic V2 test start command, which selects a test by RfTestIds and passes its
 * settings as a raw byte list.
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
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RfStartTestParamV2)]
    [ParameterProvider(RfParameterNames.StartTest, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRfStartTestV2Command : IIsSupportedCommand
    {
        /// <summary>
        /// parameters is an untyped byte list, so this signature does not check its layout against
        /// the chosen testId. The types also accept an empty list.
        /// </summary>
        Task StartTestAsync(RfTestIds testId, IReadOnlyList<byte> parameters);
        IPiccoloCommand<INullResponse> CreateCommand(RfTestIds testId, IReadOnlyList<byte> parameters);
    }
}
