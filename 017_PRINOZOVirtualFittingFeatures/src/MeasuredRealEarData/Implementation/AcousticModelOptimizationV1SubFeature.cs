/*
 * Keeps the measured vent correction as two read-write device parameters, a vector index and an
 * enabled flag, and reads them live through parameter value providers instead of holding its own
 * copies. Setting an index writes both parameters and raises ModelChanged. Clearing restores the
 * default index, turns the flag off and raises MeasuredRealEarDataCleared, then ModelChanged.
 * Measured data counts as active exactly when the flag is on.
 */
using System;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.TeldeLia.Parameters;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation;

public class AcousticModelOptimizationV1SubFeature : IAcousticModelOptimizationV1SubFeature
{
	private readonly IParameterValueProvider<int> _ventVectorIndexValueProvider;
	private readonly IParameterValueProvider<bool> _isMeasuredVentCorrectionEnabledValueProvider;

	public bool IsMeasuredVentCorrectionEnabled => _isMeasuredVentCorrectionEnabledValueProvider.ParameterValue;
	public bool IsMeasuredDataActive => IsMeasuredVentCorrectionEnabled;
	public int MeasuredVentVectorIndex => _ventVectorIndexValueProvider.ParameterValue;

	public event EventHandler<ModelChangedEventArgs>? ModelChanged;

	public event EventHandler<EventArgs>? MeasuredRealEarDataCleared;

	public AcousticModelOptimizationV1SubFeature(IParameterValueProviderFactory parameterValueProviderFactory)
	{
		parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));

		_ventVectorIndexValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<int>(ManufacturerDataArea.Mda.VentOutCorrectionVectorIndex, ParameterPermission.ReadWrite);
		_isMeasuredVentCorrectionEnabledValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<bool>(ManufacturerDataArea.Mda.IsMeasuredVentCorrectionEnabled, ParameterPermission.ReadWrite);
	}

	public void SetVentCorrectionVectorIndex(int ventVectorIndex)
	{
		// Skips the writes and the ModelChanged event only when the correction is already on with
		// this same index. An equal index while the correction is disabled still goes through, so
		// the flag gets turned on.
		if (IsMeasuredVentCorrectionEnabled && _ventVectorIndexValueProvider.ParameterValue == ventVectorIndex)
		{
			return;
		}

		// This check comes after the early return, so a value outside 0 to 9 throws before any
		// parameter is touched.
		ventVectorIndex.ThrowIfOutOfBounds(nameof(ventVectorIndex), 0, 9);

		_ventVectorIndexValueProvider.ParameterValue = ventVectorIndex;
		_isMeasuredVentCorrectionEnabledValueProvider.ParameterValue = true;

		ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
	}

	public void ClearAllMeasuredData()
	{
		// When the correction is already off, nothing is written and neither event fires.
		if (IsMeasuredVentCorrectionEnabled)
		{
			_ventVectorIndexValueProvider.ParameterValue = ManufacturerDataArea.MdaDefaults.Common.VentOutCorrectionVectorIndex;
			_isMeasuredVentCorrectionEnabledValueProvider.ParameterValue = false;

			MeasuredRealEarDataCleared?.Invoke(this, EventArgs.Empty);
			ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
		}
	}
}
