using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;

/// <summary>
/// This functionality concerns a few specific <see cref="ILogicalParameterContext"/>s that need to be migrated from
/// older data to newer firmware: the manufacturer context, the bootloader context, and one parameter,
/// specifically, from that bootloader parameter (SerialNumberBytes) to the manufacturer context 
/// (<see cref="TypeSpecificMetadataModel"/> and <see cref="DigitalInstrumentNVConfigParameter"/> manufacturing information). Specifically these parameters 
/// and contexts need migration as follows: <br/>
/// (1) The contexts themselves may be forward and backward compatible between the image being migrated and the target image, but
///     most likely the binary layout has changed a little bit between these images - particularly the manufacturer and bootloader
///     contexts.<br/>
/// (2) The value of the <see cref="DigitalInstrumentNVConfigParameter"/> in the manufacturer context needs to be updated to
///     include the information, presently stored in the manufacturer data area (<see cref="DigitalInstrumentValues.SerialNumberBytes"/>
///     and <see cref="DigitalInstrumentValues.SerialNumber"/>), that the receiver serialization object needs to `GetValueOfParameters` - the two
///     serial number fields in the former DMDA. The <see cref="TypeSpecificMetadataModel"/> is a structure saved only by certain
///     model shipping/tuning applications - it's not necessary for it to be present, but if and only if it is present, the serial
///     number information needs to be written to this structure too.<br/>
/// (3) The value of the <see cref="SerialNumberParameter"/>, which was in the bootloader context, needs to be preserved so that
///     it can be updated in the manufacturing data area since these values (DigitalInstrumentValues.SerialNumber / SerialNumberBytes)
///     reside in the DMDA. This value was / is validated against the value in the NVConfigParameter inside in manufacturer context
///     (which is preserved via other means and not accounted for in this class), and the serial number can potentially be used in
///     multiple other ways - assigned to the DI for sho/chry, or used as a source for programming the DMDA.
/// </summary>
/// <remarks>
/// This description doesn't mention any case where the migration strategy is inapplicabled - that's because this must be migrated always, though the
/// implementation is expected to be smart enough to only migrate what it needs to and what it can.
/// </remarks>
public interface IManufacturerContextMigrationStrategy
{
    /// <summary>
    /// Produces the one script element that writes manufacturer data area values into the target
    /// image. The values come from the source device, for example serial number fields that were
    /// once kept in the bootloader context.
    /// </summary>
    Task<IParameterScriptElement> CreateScriptElementsForManufacturerDataAreaAsync(DigitalInstrumentValues sourceDeviceMdaValues);
}
