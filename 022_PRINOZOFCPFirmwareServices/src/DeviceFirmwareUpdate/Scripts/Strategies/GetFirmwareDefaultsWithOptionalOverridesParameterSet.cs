using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.Translators.ToneStructure;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies
{
  /// <summary>
  /// This GetMigrationParameterSet strategy class contains the overridden behavior for the getting parameter values during the migration process.
  /// </summary>
  public class GetFirmwareDefaultsWithOptionalOverridesParameterSet : GetMigrationParameterSet
  {
    public GetFirmwareDefaultsWithOptionalOverridesParameterSet(IMultiToneParameterMigration multiToneMigration, ILogicalParameterInterfaceVersion sourceLpiVersion, ILogicalParameterInterfaceVersion targetLpiVersion, ICategorizedLogger log, DigitalInstrumentValues targetDeviceManualOverrides = null, IFrequencyAndLevelParameterProvider frequencyAndLevelProviderOverride = null)
      : base(multiToneMigration, sourceLpiVersion, targetLpiVersion, log, targetDeviceManualOverrides, frequencyAndLevelProviderOverride)
    {
    }

    /// <summary>
    /// Gets the full set of parameters used during DFU migration
    /// </summary>
    /// <param name="sourceDeviceValues">Parameter values from the source device (before upgrading)</param>
    /// <param name="targetFirmwareDefaults">Default parameters values from the target firmware (that is being installed on the device).</param>
    public override ScriptParameterSet GetDfuMigrationParameterSet(DigitalInstrumentValues sourceDeviceValues, DigitalInstrumentValues targetFirmwareDefaults)
    {
      // When multi-tone values can be transformed, later steps use the transformed source values
      // in place of the raw ones.
      if (TransformMultiTonesIntoNativeParametersIfRequired(sourceDeviceValues, out DigitalInstrumentValues transformedSourceDeviceValues))
      {
        sourceDeviceValues = transformedSourceDeviceValues;
      }

      // The baseline starts as a copy, so adding overrides leaves targetFirmwareDefaults unchanged
      // in the returned set.
      var baselineValues = new DigitalInstrumentValues(targetFirmwareDefaults);

      // If TargetDeviceManualOverrides is provided, then combine TargetDeviceManualOverrides and targetFirmwareDefaults into a single collection.
      if (TargetDeviceManualOverrides != null)
      {
        // Manual overrides are merged into the baseline rather than put into TargetValueOverrides,
        // which stays empty in this strategy.
        baselineValues.AddRange(TargetDeviceManualOverrides);
      }

      var migrationParameterValues = new ScriptParameterSet(sourceDeviceValues, targetFirmwareDefaults)
      {
        TargetBaselineValues = baselineValues,
        TargetValueOverrides = new DigitalInstrumentValues(),
      };

      // Runs after the set is fully built, because it works on the assembled collections.
      TransformTargetDeviceMultiTonesToNativeValues(migrationParameterValues);

      return migrationParameterValues;
    }
  }
}
