/*
 * Wraps the two threshold parameters of one preset for a device type whose noise-reduction
 * identifier properties all throw NotSupportedException. Providers are requested only when both
 * the monaural and the custom-device flags are set. HasAhlThresholdParameters reports whether both
 * providers exist, and the two value properties read and write through them.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation
{
	public class PiccoloAdvancedEnvironmentClassificationPresetParameterProvider : IAdvancedEnvironmentClassificationPresetParameterProvider
	{
		private readonly int _presetIndex;
		private readonly string _context;

		private readonly IParameterValueProvider<Double> _ahlThresholdOffsetParameter;
		private readonly IParameterValueProvider<Double> _ahlThresholdSlopeParameter;

		public PiccoloAdvancedEnvironmentClassificationPresetParameterProvider(FirmwareConfigurationVersion firmwareConfigurationVersion, Int32 presetIndex,
		                                                                       IParameterValueProviderFactory parameterValueProviderFactory,
		                                                                       Boolean supportsMonauralNoiseReduction = false, Boolean supportsLowLevelNoiseReduction = false,
		                                                                       Boolean isCustomDeviceWithMnr = false)
		{
			_presetIndex = presetIndex;
			// Preset index 0 gives the context Memory1, because the index is zero-based and the
			// context is one-based.
			_context = $"Memory{presetIndex + 1}";

			// Providers are requested only when both flags are true; in every other case both
			// fields stay null.
			if (supportsMonauralNoiseReduction)
			{
				if (isCustomDeviceWithMnr)
				{
					_ahlThresholdOffsetParameter = parameterValueProviderFactory.CreateParameterValueProvider<Double>(MnrAhlThresholdOffset, ParameterPermission.AlwaysReadWrite);
					_ahlThresholdSlopeParameter = parameterValueProviderFactory.CreateParameterValueProvider<Double>(MnrAhlThresholdSlope, ParameterPermission.AlwaysReadWrite);
				}
			}
		}

		public ParameterIdentifier MnrAhlThresholdOffset => throw new NotSupportedException("Piccolo does not currently support MNR");
		public ParameterIdentifier MnrAhlThresholdSlope => throw new NotSupportedException("Piccolo does not currently support MNR");
		public ParameterIdentifier SmnrAhlThresholdOffset => throw new NotSupportedException("Piccolo does not support SMNR");
		public ParameterIdentifier SmnrAhlThresholdSlope => throw new NotSupportedException("Piccolo does not support SMNR");

		/// <summary>
		/// Callers check this before using the value properties, which dereference the providers
		/// without a null check.
		/// </summary>
		public Boolean HasAhlThresholdParameters
			=> _ahlThresholdOffsetParameter != null && _ahlThresholdSlopeParameter != null;

		public Double AhlThresholdOffsetParameterValue
		{
			get => _ahlThresholdOffsetParameter.ParameterValue;
			set => _ahlThresholdOffsetParameter.ParameterValue = value;
		}

		public Int32 AhlThresholdSlopeParameterValue
		{
			// Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 reads as 2
			// and 3.5 reads as 4.
			get => Convert.ToInt32(_ahlThresholdSlopeParameter.ParameterValue);
			set => _ahlThresholdSlopeParameter.ParameterValue = value;
		}
	}
}
