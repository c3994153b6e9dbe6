using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
  /// <summary>
  /// This class contains the collections of I/O parameter values used during the firmware migration process.
  /// </summary>
  public sealed class ScriptParameterSet
  {
    /// <summary>
    /// Source values and target defaults are required. Baseline values and overrides are optional
    /// and set afterwards.
    /// </summary>
    public ScriptParameterSet(DigitalInstrumentValues sourceDeviceValues, DigitalInstrumentValues targetFirmwareDefaults)
    {
      SourceDeviceValues = sourceDeviceValues.ThrowIfNull(nameof(sourceDeviceValues));
      TargetFirmwareDefaults = targetFirmwareDefaults.ThrowIfNull(nameof(targetFirmwareDefaults));
    }

    /// <summary>
    /// The value of all parameters on the source device before upgrading.
    /// NOTE: can't just read the current values from device, because in some cases the device may only respond with register shift parameter values.  Reassembling what the full parameter value is from what the device responds with is somewhat complicated.
    /// </summary>
    public DigitalInstrumentValues SourceDeviceValues { get; set; }

    /// <summary>
    /// The default parameter values in the target firmware that is being installed on the device.
    /// </summary>
    public DigitalInstrumentValues TargetFirmwareDefaults { get; set; }

    /// <summary>
    /// A collection of parameters containing a "baseline" value for all target parameters.
    /// </summary>
    public DigitalInstrumentValues TargetBaselineValues { get; set; }

    /// <summary>
    /// Values that will override the TargetBaselineValues.
    /// </summary>
    public DigitalInstrumentValues TargetValueOverrides { get; set; }
  }
}
