/*
 * Prepares instrument values read from a source preset before they are copied. It first overwrites
 * them with a fixed set of parameter values given at construction. Then, for an equalizer preset
 * that applies its slider gain, it adds that slider gain into the three kneepoint gain parameters
 * and removes the slider gain parameter. Parameter identifiers come from an identifier provider
 * built on each call from the source preset index and a flag derived from the firmware platform.
 * The values passed in are changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
	public class CopyMobilePresetParametersConverter : ICopyMobilePresetParametersConverter
	{
		private readonly IMecoFeature _mecoFeature;
		/// <summary>
		/// Written into every converted set on each call, replacing any value already present under
		/// the same identifier.
		/// </summary>
		private readonly IDictionary<ParameterIdentifier, object> _parametersToOverride;
		private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

		public CopyMobilePresetParametersConverter(
			IMecoFeature mecoFeature,
			IDictionary<ParameterIdentifier, object> parametersToOverride,
			FirmwareConfigurationVersion firmwareConfigurationVersion)
		{
			_mecoFeature = mecoFeature.ThrowIfNull(nameof(mecoFeature));
			_parametersToOverride = parametersToOverride.ThrowIfNull(nameof(parametersToOverride));
			_firmwareConfigurationVersion = firmwareConfigurationVersion;
		}

		public void ConvertSourceInstrumentValues(
			int sourcePresetIndex,
			ReadOnlyModeledInstrumentValues initialInstrumentValues)
		{
			foreach (var kvp in _parametersToOverride)
			{
				// There is probably a way to do this setting of parameters from the outside only once, without needing
				// to put them inside the ConvertSourceInstrumentValues(). But, it is what it is.
				initialInstrumentValues[kvp.Key] = kvp.Value;
			}

			var mecoFeaturePresetParameterIdentifierProvider = new MecoFeaturePresetParameterIdentifierProvider(
				_firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo(),
				sourcePresetIndex);

			// The conversion from PEQ to Meco is only required for "legacy" (non-Piccolo/non-Pinot and non-Rosetta) devices.
			if (!(_mecoFeature.FeaturePresets[sourcePresetIndex] is IModelInputEqualizerPreset equalizerPreset)
				|| !equalizerPreset.ApplyEqualizerSliderGain
				|| !initialInstrumentValues.ContainsKey(mecoFeaturePresetParameterIdentifierProvider.EqualizerSliderGainParameter)
				|| !initialInstrumentValues.ContainsKey(mecoFeaturePresetParameterIdentifierProvider.GainAtThresholdKneepoint1Parameter)
				|| !initialInstrumentValues.ContainsKey(mecoFeaturePresetParameterIdentifierProvider.GainAtThresholdKneepoint2Parameter)
				|| !initialInstrumentValues.ContainsKey(mecoFeaturePresetParameterIdentifierProvider.GainAtThresholdKneepoint3Parameter))
			{
				// Leaves the values as they are, apart from the overrides already written, when
				// the preset is not an equalizer preset, does not apply slider gain, or any one of
				// the four parameters is missing from the read values.
				return;
			}

			var equalizerSliderGain = equalizerPreset.EqualizerSliderGain;

			// After this removal the slider gain survives only inside the three kneepoint gains
			// computed below.
			initialInstrumentValues.Remove(
				mecoFeaturePresetParameterIdentifierProvider.EqualizerSliderGainParameter);

			ApplyEqualizerSliderGainToGainParameter(
				initialInstrumentValues,
				mecoFeaturePresetParameterIdentifierProvider.GainAtThresholdKneepoint1Parameter,
				equalizerSliderGain);

			ApplyEqualizerSliderGainToGainParameter(
				initialInstrumentValues,
				mecoFeaturePresetParameterIdentifierProvider.GainAtThresholdKneepoint2Parameter,
				equalizerSliderGain);

			ApplyEqualizerSliderGainToGainParameter(
				initialInstrumentValues,
				mecoFeaturePresetParameterIdentifierProvider.GainAtThresholdKneepoint3Parameter,
				equalizerSliderGain);
		}

		/// <summary>
		/// Adds the slider gain element by element to the stored kneepoint gain list and stores the
		/// sums as a new list; for example, stored [10, 12, 14] with slider gain [2, -1, 0] becomes
		/// [12, 11, 14]. A null stored value or a length mismatch throws, and kneepoints already
		/// updated earlier in the same call keep their new values.
		/// </summary>
		private static void ApplyEqualizerSliderGainToGainParameter(
			ReadOnlyModeledInstrumentValues initialInstrumentValues,
			ParameterIdentifier parameterIdentifier,
			IReadOnlyCollection<double> equalizerSliderGain)
		{
			var initialValue = initialInstrumentValues[parameterIdentifier];

			initialValue.ThrowIfNull(nameof(initialValue));

			var initialValueAsList = initialValue.ConvertTo<IList<double>>();

			if (initialValueAsList.Count != equalizerSliderGain.Count)
			{
				throw new InvalidOperationException(
					FormattableString.Invariant(
						$"Initial value has {initialValueAsList.Count} elements bit equalizer gain has {equalizerSliderGain.Count} elements."));
			}

			initialInstrumentValues[parameterIdentifier] = equalizerSliderGain.Select(
				(t, i) => initialValueAsList[i] + t).ToList();
		}
	}
}
