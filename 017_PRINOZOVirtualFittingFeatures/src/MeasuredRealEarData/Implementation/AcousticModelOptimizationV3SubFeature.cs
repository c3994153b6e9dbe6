/*
 * Manages auto-fit modeling data. It pushes the correction spectra of an AutoFitResult into
 * IMeasuredRealEarDataFeature and tracks, through one read-write flag parameter, whether that data
 * is in use. Clearing overwrites the spectra with a new one built from the feature's spectrum
 * definition and switches the flag off. A listener on the flag records changes made while
 * deserialization runs; when the notifier reports completion with the flag off,
 * MeasuredRealEarDataCleared is raised so listeners learn that loaded settings dropped the data.
 * It also exposes the inward microphone amplifier and decimation filter gains.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.TeldeLia.Parameters;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation;
public class AcousticModelOptimizationV3SubFeature : IAcousticModelOptimizationV3SubFeature, IDependencyResolutionListener
{
	private readonly IParameterValueProvider<bool> _isAutoFitDataEnabledValueProvider;
	private readonly IParameterValueProvider<string> _inwardMicAmpGainValueProvider;
	private readonly IParameterValueProvider<double> _inwardMicDecimationFilterGainValueProvider;
	/// <summary>
	/// Set by a flag change during deserialization. It is reset only when a completed
	/// deserialization finds auto-fit off.
	/// </summary>
	private bool _hasAutoFitEnabledStatusChangedFromDeserialization;

	[NeedsDependency]
	private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

	[NeedsDependency]
	private readonly IDeserializationNotifier _deserializationNotifier;
	private double? _cachedInwardMicAmpGain;

	public bool IsAutoFitDataInUse => _isAutoFitDataEnabledValueProvider.ParameterValue;
	public bool IsMeasuredDataActive => IsAutoFitDataInUse;
	public double InwardMicDecimationFilterGain => _inwardMicDecimationFilterGainValueProvider.ParameterValue;
	/// <summary>
	/// Parsed on the first read, and the result is reused on later reads of this instance.
	/// </summary>
	public double InwardMicAmpGain => _cachedInwardMicAmpGain ??= ParseInwardMicAmpGainString(_inwardMicAmpGainValueProvider.ParameterValue);

	private static double ParseInwardMicAmpGainString(string inwardMicAmpGainString)
	{
		// TrimStart and TrimEnd strip any run of the given characters, not the exact words.
		// "AmpGain6db" becomes "6" and yields 6.0, and "AmpGain-3db" yields -3.0.
		if (double.TryParse(
				inwardMicAmpGainString.TrimStart("AmpGain".ToCharArray())
									  .TrimEnd("db".ToCharArray()),
				out double inwardMicAmpGain))
		{
			return inwardMicAmpGain;
		}

		throw new InvalidCastException($"Value of InwardFacingMicAmpGain was not in the expected format. Expected 'AmpGainXdb', but value was {inwardMicAmpGainString}.");
	}

	public event EventHandler<EventArgs>? MeasuredRealEarDataCleared;

	public AcousticModelOptimizationV3SubFeature(IParameterValueProviderFactory parameterValueProviderFactory, IInwardMicGainParameterIdentifierProvider inwardMicGainIdentifierProvider)
	{
		parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
		inwardMicGainIdentifierProvider.ThrowIfNull(nameof(inwardMicGainIdentifierProvider));

		_isAutoFitDataEnabledValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<bool>(ManufacturerDataArea.Mda.AutoFitModelingDataActive, ParameterPermission.ReadWrite);
		if (_isAutoFitDataEnabledValueProvider is not null)
		{
			_isAutoFitDataEnabledValueProvider.ParameterValueChanged += IsAutoFitEnabled_ParameterValueChanged;
		}

		_inwardMicAmpGainValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<string>(inwardMicGainIdentifierProvider.InwardMicAmpGainParameterIdentifier, ParameterPermission.WriteOnly);
		_inwardMicDecimationFilterGainValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<double>(inwardMicGainIdentifierProvider.InwardMicDecimationFilterGainParameterIdentifier, ParameterPermission.WriteOnly);
	}

	public void SetAutoFitResult(AutoFitResult autoFitResult, bool useNewModelingData)
	{
		// The compound OR only ever turns the flag on. Passing false leaves both the flag and the
		// modeling parameters untouched.
		_isAutoFitDataEnabledValueProvider.ParameterValue |= useNewModelingData;

		if (useNewModelingData)
		{
			_measuredRealEarDataFeature.SetModelingParameters(autoFitResult.RealEarCouplerDifferenceInsert,
															  null,
															  autoFitResult.ResidualCavityCorrection,
															  autoFitResult.VentInCorrection,
															  autoFitResult.VentOutCorrection);
		}
	}

	public void ClearAllMeasuredData()
	{
		if (IsAutoFitDataInUse)
		{
			// One instance is passed for all four spectrum arguments, and the spectra are written
			// before the flag is switched off.
			Spectrum zeroedSpectrum = new (_measuredRealEarDataFeature.ModelingSpectrumDefinition);

			_measuredRealEarDataFeature.SetModelingParameters(zeroedSpectrum,
															  null,
															  zeroedSpectrum,
															  zeroedSpectrum,
															  zeroedSpectrum);

			_isAutoFitDataEnabledValueProvider.ParameterValue = false;
			MeasuredRealEarDataCleared?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// The notifier is an injected dependency, so the subscription waits until dependencies are
	/// resolved instead of happening in the constructor.
	/// </summary>
	public void OnDependenciesResolved()
	{
		_deserializationNotifier.DeserializationCompleted += DeserializationNotifier_DeserializationCompleted;
	}

	private void IsAutoFitEnabled_ParameterValueChanged(object? sender, ParameterValueChangedEventArgs e)
	{
		if (_deserializationNotifier.IsDeserializing)
		{
			_hasAutoFitEnabledStatusChangedFromDeserialization = true;
		}
	}

	private void DeserializationNotifier_DeserializationCompleted(object? sender, EventArgs e)
	{
		if (_hasAutoFitEnabledStatusChangedFromDeserialization && !IsAutoFitDataInUse)
		{
			_hasAutoFitEnabledStatusChangedFromDeserialization = false;

			MeasuredRealEarDataCleared?.Invoke(this, EventArgs.Empty);
		}
	}
}
