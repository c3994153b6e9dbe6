/*
 * Base class for building the parameter set used in a device firmware update migration. Derived
 * classes implement GetDfuMigrationParameterSet and reuse the protected helpers. The constructor
 * fixes the source and target logical parameter interface versions, a frequency-and-level
 * provider, and a set of manual target overrides that always carries the battery level step size.
 * Both transform helpers ask the multi-tone migration for native equivalents and then swap the
 * multi-tone entries out through ReplaceMultiTonesWithNativeParameters. The target transform can
 * also write a parameter set style chosen by GetTargetImageParameterSetStyleOverrideIfRequired
 * into the overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
	public abstract class GetMigrationParameterSet : IGetMigrationParameterSet
	{
		/// <summary>
		/// The constructor assigns this value to System.BatteryLevelStepSize after the caller's
		/// overrides are cloned.
		/// </summary>
		private const int TargetFirmwareBatteryLevelStepSizeOverride = 10;

		/// <summary>
		/// Threshold version for the parameter set style change. A style override is produced only
		/// when the source version is at or below it and the target version is above it.
		/// </summary>
		private static readonly LogicalParameterInterfaceVersion _parameterSetStyleChangedVersion =
			new LogicalParameterInterfaceVersion("0.1.2.2.0");

		/// <summary>
		/// Only TransformMultiTonesIntoNativeParametersIfRequired passes this to the migration; the
		/// target-device transform passes null instead.
		/// </summary>
		private readonly IFrequencyAndLevelParameterProvider _frequencyAndLevelProvider;

		/// <summary>
		/// The source and target versions are used only in the threshold check in
		/// GetTargetImageParameterSetStyleOverrideIfRequired.
		/// </summary>
		private readonly ILogicalParameterInterfaceVersion _sourceLpiVersion;

		private readonly ILogicalParameterInterfaceVersion _targetLpiVersion;

		public abstract ScriptParameterSet GetDfuMigrationParameterSet(DigitalInstrumentValues sourceDeviceValues,
			DigitalInstrumentValues targetFirmwareDefaults);

		protected IMultiToneParameterMigration MultiToneMigration { get; }

		/// <summary>
		/// Never null. It holds a clone of the caller's overrides, or a new empty set, plus the
		/// battery level step size entry.
		/// </summary>
		protected DigitalInstrumentValues TargetDeviceManualOverrides { get; }

		protected ICategorizedLogger Log { get; }

		public GetMigrationParameterSet(
			IMultiToneParameterMigration multiToneMigration,
			ILogicalParameterInterfaceVersion sourceLpiVersion,
			ILogicalParameterInterfaceVersion targetLpiVersion,
			ICategorizedLogger log,
			DigitalInstrumentValues targetDeviceValueOverrides = null,
			IFrequencyAndLevelParameterProvider frequencyAndLevelProviderOverride = null)
		{
			MultiToneMigration = multiToneMigration.ThrowIfNull(nameof(multiToneMigration));
			_sourceLpiVersion = sourceLpiVersion.ThrowIfNull(nameof(sourceLpiVersion));
			_targetLpiVersion = targetLpiVersion.ThrowIfNull(nameof(targetLpiVersion));
			Log = log.ThrowIfNull(nameof(Log));
			TargetDeviceManualOverrides = targetDeviceValueOverrides?.Clone() ?? new DigitalInstrumentValues();

			// This param always needs to be manually set to 10 to mitigate queue overflows in the target firmware
			log.Info("Overriding parameter System.BatteryLevelStepSize to 10% to mitigate queue overflows in the target image in DFU mode.");
			TargetDeviceManualOverrides[new ParameterIdentifier("System", "BatteryLevelStepSize")] = TargetFirmwareBatteryLevelStepSizeOverride;

			// Falls back to the Piccolo provider when no override is supplied.
			_frequencyAndLevelProvider = frequencyAndLevelProviderOverride ?? new FrequencyAndLevelParameterProviderPiccolo();
		}

		/// <summary>
		/// This method determines if the operator used multi-tones to set their PTA thresholds in their device
		/// and then returns a transformed <see cref="DigitalInstrumentValues"/> containing native parameters
		/// if they did.
		/// </summary>
		/// <param name="parametersToConvertIfNeeded">The parameters that are to be transformed from multi-tone to native parameter based on <see cref="IMultiToneParameterMigration"/>.</param>
		/// <param name="nativeInstrumentValues">The instrument values that contain the native equivalents of the multi tones if needed; otherwise <c>null</c>.</param>
		/// <returns><c>True</c> if the parameters contain multi-tones; otherwise <c>false</c>.</returns>
		protected bool TransformMultiTonesIntoNativeParametersIfRequired(
			DigitalInstrumentValues parametersToConvertIfNeeded, out DigitalInstrumentValues nativeInstrumentValues)
		{
			// Set first so callers get null whenever no multi-tone parameters are found.
			nativeInstrumentValues = null;
			var (multiToneNativeValues, multiToneIds) =
				MultiToneMigration.GetNativeDigitalInstrumentValuesFromMultiTones(parametersToConvertIfNeeded,
					_frequencyAndLevelProvider);

			// A null native value set makes this false through the null-conditional comparison,
			// the same as an empty one.
			var multiToneParametersFound = multiToneNativeValues?.Count > 0;

			if (multiToneParametersFound)
			{
				nativeInstrumentValues = ReplaceMultiTonesWithNativeParameters(parametersToConvertIfNeeded,
					multiToneNativeValues, multiToneIds);
			}

			return multiToneParametersFound;
		}

		protected void TransformTargetDeviceMultiTonesToNativeValues(ScriptParameterSet parameterSet)
		{
			// The two sets are held in locals and written back together after the replacements.
			var targetBaselineValues = parameterSet.TargetBaselineValues;
			var targetValueOverrides = parameterSet.TargetValueOverrides;

			// Baseline multi-tone entries are resolved with a null frequency-and-level provider.
			var (multiToneNativeValues, targetMultiToneIds) =
				MultiToneMigration.GetNativeDigitalInstrumentValuesFromMultiTones(targetBaselineValues, null);
			targetBaselineValues =
				ReplaceMultiTonesWithNativeParameters(targetBaselineValues, multiToneNativeValues, targetMultiToneIds);

			// The overrides are rewritten only when one of their keys is a multi-tone id found in
			// the baseline; otherwise they are kept as given.
			if (targetValueOverrides?.Count > 0 && targetValueOverrides.Any(x => targetMultiToneIds.Contains(x.Key)))
			{
				//Merge the baseline and overridden values, in case the operator used default 11 TX settings,
				//but overrode one single TX threshold with one native 5 TX setting via manual override.
				var mergedValuesWithManualOverrides = targetBaselineValues.Clone();
				// The native values are recomputed from baseline plus overrides, but the result is
				// applied only to the overrides set.
				mergedValuesWithManualOverrides.AddRange(targetValueOverrides);
				(multiToneNativeValues, targetMultiToneIds) =
					MultiToneMigration.GetNativeDigitalInstrumentValuesFromMultiTones(
						mergedValuesWithManualOverrides, null);
				targetValueOverrides =
					ReplaceMultiTonesWithNativeParameters(targetValueOverrides, multiToneNativeValues,
						targetMultiToneIds);
			}

			// Read with a cast to string, so a non-string value under this key throws
			// InvalidCastException.
			var sourceDeviceParameterSetStyle =
				(string) parameterSet.SourceDeviceValues[new ParameterIdentifier("System", "ParameterSetStyle")];
			parameterSet.TargetBaselineValues = targetBaselineValues;
			parameterSet.TargetValueOverrides = targetValueOverrides;

			var targetParameterSetStyleOverride =
				GetTargetImageParameterSetStyleOverrideIfRequired(sourceDeviceParameterSetStyle);

			// The style is written into the overrides after the multi-tone replacement has run, so
			// that step cannot drop it.
			if (!string.IsNullOrEmpty(targetParameterSetStyleOverride))
			{
				Log.Info(
					$"Overriding parameter set style {sourceDeviceParameterSetStyle} to {targetParameterSetStyleOverride} as part of the DFU script.");
				parameterSet.TargetValueOverrides[new ParameterIdentifier("System", "ParameterSetStyle")] =
					targetParameterSetStyleOverride;
			}
		}

		/// <summary>
		/// Keeps only the entries whose keys are not multi-tone ids, then adds the native
		/// equivalents. Example: values {A, MT1, MT2}, ids {MT1, MT2} and native {N1, N2} give {A,
		/// N1, N2}.
		/// </summary>
		private static DigitalInstrumentValues ReplaceMultiTonesWithNativeParameters(
			DigitalInstrumentValues values, DigitalInstrumentValues nativeMultiToneParameters,
			IReadOnlyCollection<ParameterIdentifier> multiToneParameterIds)
		{
			values = values.Intersect(values.Keys.Except(multiToneParameterIds));
			values.AddRange(nativeMultiToneParameters);

			return values;
		}

		/// <summary>
		/// Returns the literal style "GalaxyCicIicZnAir" only when the versions straddle the
		/// threshold and the source style equals "C12R01", ignoring case; otherwise it returns
		/// null. Example: a source version equal to 0.1.2.2.0 passes the first test because the
		/// comparison is &gt;=. The style string is checked only after both version tests pass.
		/// </summary>
		public string GetTargetImageParameterSetStyleOverrideIfRequired(string sourceDeviceParameterSetStyle)
		{
			if (_parameterSetStyleChangedVersion >= _sourceLpiVersion &&
			    _parameterSetStyleChangedVersion < _targetLpiVersion &&
			    sourceDeviceParameterSetStyle.Equals("C12R01",
				    StringComparison.OrdinalIgnoreCase))
			{
				return "GalaxyCicIicZnAir";
			}

			return null;
		}
	}
}
