/*
 * Describes a second query for RIC control flags that registers under the same GetControlFlags
 * parameter name as IRicGetControlFlagsV1Command.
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

    /// <summary>
    /// Its availability attribute and its response both name V1a.
    /// </summary>
    [PiccoloExtension]
    [AvailableOn(Devices.Firmware.FirmwareSupportManager.AllDevicePresetId, Firmware.Events.PiccoloProtocol.RicGetControlsV1a)]
    [ParameterProvider(RicParameterNames.GetControlFlags, ParameterLogicalTypes.ScriptCommand, ParameterAccess.ReadWrite | ParameterAccess.Script)]
    public interface IRicGetControlFlagsV1aCommand : IIsSupportedCommand
    {
        /// <summary>
        /// The awaited call and CreateCommand both resolve to a response whose flags are two bools,
        /// with no byte-valued flag.
        /// </summary>
        Task<IRicGetControlFlagsV1aResponse> GetControlFlagsAsync();
        IPiccoloCommand<IRicGetControlFlagsV1aResponse> CreateCommand();

    }
}
