/*
 * Resolves the two threshold parameters for one preset by choosing one identifier pair from the
 * device flags, then exposes them through read-write value properties. The monaural flag takes
 * precedence over the low-level flag. With neither flag set no providers exist, and
 * HasAhlThresholdParameters is false.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation
{
	public class SsiAdvancedEnvironmentClassificationPresetParameterProvider : IAdvancedEnvironmentClassificationPresetParameterProvider
	{
		private readonly int _presetIndex;
		private readonly string _context;

		private readonly IParameterValueProvider<double> _ahlThresholdOffsetParameter;
		private readonly IParameterValueProvider<double> _ahlThresholdSlopeParameter;

		public SsiAdvancedEnvironmentClassificationPresetParameterProvider(FirmwareConfigurationVersion firmwareConfigurationVersion, int presetIndex,
		                                                                   IParameterValueProviderFactory parameterValueProviderFactory,
		                                                                   bool supportsMonauralNoiseReduction = false, bool supportsLowLevelNoiseReduction = false,
		                                                                   bool isCustomDeviceWithMnr = false)
		{
			_presetIndex = presetIndex;
			// Preset index 2 gives the context Memory3.
			_context = $"Memory{presetIndex + 1}";

			// With the monaural flag set, the custom-device flag picks the Mnr pair over the Nr
			// pair; the low-level flag is consulted only when the monaural flag is false.
			if (supportsMonauralNoiseReduction)
			{
				if (isCustomDeviceWithMnr)
				{
					_ahlThresholdOffsetParameter = parameterValueProviderFactory.CreateParameterValueProvider<double>(MnrAhlThresholdOffset, ParameterPermission.AlwaysReadWrite);
					_ahlThresholdSlopeParameter = parameterValueProviderFactory.CreateParameterValueProvider<double>(MnrAhlThresholdSlope, ParameterPermission.AlwaysReadWrite);
				} else
				{
					_ahlThresholdOffsetParameter = parameterValueProviderFactory.CreateParameterValueProvider<double>(NrAhlThresholdOffset, ParameterPermission.AlwaysReadWrite);
					_ahlThresholdSlopeParameter = parameterValueProviderFactory.CreateParameterValueProvider<double>(NrAhlThresholdSlope, ParameterPermission.AlwaysReadWrite);
				}
			}
			else if (supportsLowLevelNoiseReduction)
			{
				_ahlThresholdOffsetParameter = parameterValueProviderFactory.CreateParameterValueProvider<double>(SmnrAhlThresholdOffset, ParameterPermission.AlwaysReadWrite);
				_ahlThresholdSlopeParameter = parameterValueProviderFactory.CreateParameterValueProvider<double>(SmnrAhlThresholdSlope, ParameterPermission.AlwaysReadWrite);
			}
		}

		/// <summary>
		/// Each identifier is built anew on every access from a fixed name and the zero-based
		/// preset index.
		/// </summary>
		private ParameterIdentifier NrAhlThresholdOffset => new ParameterIdentifier("NR_AHL_TkOffset", _presetIndex);
		private ParameterIdentifier NrAhlThresholdSlope => new ParameterIdentifier("NR_AHL_TkSlope", _presetIndex);
		public ParameterIdentifier MnrAhlThresholdOffset => new ParameterIdentifier("MNR_AHL_TkOffset", _presetIndex);
		public ParameterIdentifier MnrAhlThresholdSlope => new ParameterIdentifier("MNR_AHL_TkSlope", _presetIndex);
		public ParameterIdentifier SmnrAhlThresholdOffset => new ParameterIdentifier("SMNR_AHLThresholdOffset", _presetIndex);
		public ParameterIdentifier SmnrAhlThresholdSlope => new ParameterIdentifier("SMNR_AHLThresholdOffsetSlope", _presetIndex);

		/// <summary>
		/// The value properties dereference the providers without a null check, so callers test
		/// this first.
		/// </summary>
		public bool HasAhlThresholdParameters => _ahlThresholdOffsetParameter != null && _ahlThresholdSlopeParameter != null;

		public double AhlThresholdOffsetParameterValue
		{
			get => _ahlThresholdOffsetParameter.ParameterValue;
			// Writes go straight to the provider, with no range check here.
			set => _ahlThresholdOffsetParameter.ParameterValue = value;
		}

		public int AhlThresholdSlopeParameterValue
		{
			// The cast truncates toward zero, so 3.9 reads as 3 and -3.9 reads as -3, unlike a
			// rounding conversion.
			get => (int)_ahlThresholdSlopeParameter.ParameterValue;
			set => _ahlThresholdSlopeParameter.ParameterValue = value;
		}
	}
}
