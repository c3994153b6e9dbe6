/*
 * Stores the measured acoustic-modeling selection as three read-write device parameters: an
 * enabled flag, a version number and a correction index. Setting a correction writes the version
 * and index first, then switches the flag on and raises ModelChanged. Clearing puts all three back
 * to their defaults and raises MeasuredRealEarDataCleared, then ModelChanged. The getters fall
 * back to false or 0 when their provider is null, and measured data is active exactly when the
 * flag reads true.
 */
using System;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.TeldeLia.Parameters;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation;

public class AcousticModelOptimizationV2SubFeature : IAcousticModelOptimizationV2SubFeature
{
	private readonly IParameterValueProvider<bool> _isTalnomexBasedAcousticModelingEnabledValueProvider;
	private readonly IParameterValueProvider<int> _talnomexBasedAcousticModelingVersionNumberValueProvider;
	private readonly IParameterValueProvider<int> _talnomexBasedAcousticModelingIndexValueProvider;

	public bool IsTalnomexBasedAcousticModelingEnabled => _isTalnomexBasedAcousticModelingEnabledValueProvider?.ParameterValue ?? false;
	public bool IsMeasuredDataActive => IsTalnomexBasedAcousticModelingEnabled;
	public int TalnomexBasedAcousticModelingVersionNumber => _talnomexBasedAcousticModelingVersionNumberValueProvider?.ParameterValue ?? 0;
	public int TalnomexBasedAcousticModelingIndex => _talnomexBasedAcousticModelingIndexValueProvider?.ParameterValue ?? 0;

	public event EventHandler<ModelChangedEventArgs>? ModelChanged;

	public event EventHandler<EventArgs>? MeasuredRealEarDataCleared;

	public AcousticModelOptimizationV2SubFeature(IParameterValueProviderFactory parameterValueProviderFactory)
	{
		parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));

		_isTalnomexBasedAcousticModelingEnabledValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<bool>(ManufacturerDataArea.Mda.IsTalnomexBasedAcousticModelingEnabled, ParameterPermission.ReadWrite);
		_talnomexBasedAcousticModelingVersionNumberValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<int>(ManufacturerDataArea.Mda.TalnomexBasedAcousticModelingVersionNumber, ParameterPermission.ReadWrite);
		_talnomexBasedAcousticModelingIndexValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<int>(ManufacturerDataArea.Mda.TalnomexBasedAcousticModelingIndex, ParameterPermission.ReadWrite);
	}

	public void SetTalnomexBasedAcousticModelingCorrectionIndex(int correctionIndex, int modelingVersionNumber)
	{
		// A null enabled-flag provider turns the whole call into a no-op: no range check, no
		// writes and no event.
		if (_isTalnomexBasedAcousticModelingEnabledValueProvider is not null)
		{
			// The index must lie between 0 and byte.MaxValue (255), so it fits in one byte. The
			// version number is stored without any check.
			correctionIndex.ThrowIfOutOfBounds(nameof(correctionIndex), 0, byte.MaxValue);

			_talnomexBasedAcousticModelingVersionNumberValueProvider.ParameterValue = modelingVersionNumber;
			_talnomexBasedAcousticModelingIndexValueProvider.ParameterValue = correctionIndex;
			// The flag is written last, after the version and index, and the event fires only
			// after all three writes, so handlers see the complete set.
			_isTalnomexBasedAcousticModelingEnabledValueProvider.ParameterValue = true;

			ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
		}
	}

	public void ClearAllMeasuredData()
	{
		// Unlike the setter, this is gated on the flag value, so clearing while modeling is off
		// writes nothing and raises no events.
		if (IsTalnomexBasedAcousticModelingEnabled)
		{
			_isTalnomexBasedAcousticModelingEnabledValueProvider.ParameterValue = ManufacturerDataArea.MdaDefaults.Common.IsTalnomexBasedAcousticModelingEnabled;
			_talnomexBasedAcousticModelingIndexValueProvider.ParameterValue	   = ManufacturerDataArea.MdaDefaults.Common.TalnomexBasedAcousticModelingIndex;
			_talnomexBasedAcousticModelingVersionNumberValueProvider.ParameterValue = ManufacturerDataArea.MdaDefaults.Common.TalnomexBasedAcousticModelingVersionNumber;

			MeasuredRealEarDataCleared?.Invoke(this, EventArgs.Empty);
			ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
		}
	}
}
