namespace PRINOZO.VirtualFitting.Features.Streaming.Implementation;

using System;
using System.Collections.Generic;
using System.Linq;
using Common.ComponentFramework;
using Common.Definition.FirmwareStructures;
using Common.EAModel;
using Common.Extensions.System;
using Common.Logging;
using Common.Parameters;
using Environments;
using FittingConfiguration;
using Framework;
using Framework.Adjustments;
using Framework.ParameterValueProviders;
using Framework.PositionMaps;
using Framework.Serialization;
using Meco;
using Meco.Implementation;
using TeldeLia.DataAccess;
using TeldeLia.Definition.ProductStructures;
using TeldeLia.EAModel.Inputs.Factory;
using TeldeLia.Parameters;
using VirtualFitting.ComponentFramework.Data;

/// <inheritdoc cref="IMecoControls"/>
public class StreamingMecoControls
	: MecoControlsBase, IDependencyResolutionListener, IMatrixChangeListener
{
	/// <summary>
	/// The MECO feature that encapsulates data relevant to the functioning of MECO
	/// </summary>
	[NeedsDependency]
	private readonly IMecoFeature _mecoFeature;

	/// <summary>
	/// Used by this feature to determine the current environment
	/// </summary>
	[NeedsDependency]
	private readonly IEnvironmentsFeature _environmentsFeature;

	/// <summary>
	/// Provides matrix defining parameter values
	/// </summary>
	[NeedsDependency(Required = false)]
	private readonly IMatrixDefiningParameterValuesProvider
		_matrixDefiningParameterValuesProvider;

	/// <summary>
	/// The firmware configuration version of the hearing aid
	/// </summary>
	[NeedsDependency(Required = false)]
	private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

	/// <summary>
	/// Notifies the class when fitting inputs are deserializing
	/// </summary>
	[NeedsDependency(Required = false)]
	private readonly IDeserializationNotifier _deserializationNotifier;

	/// <summary>
	/// Provides access to the current formula for this fitting
	/// </summary>
	[NeedsDependency(Required = false)]
	private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

	/// <summary>
	/// Calculates the maximum applied volume parameter value for Meco in applied volume units
	/// </summary>
	[SubMembersNeedDependencies]
	private readonly StreamingMaximumAppliedVolumeCalculator _maximumAppliedVolumeCalculator;

	/// <summary>
	/// Provides the ability to quantize parameter values and retrieve escape values. It is needed for dynamically updating
	/// constrained ocl threshold parameters
	/// </summary>
	private readonly IDigitalParameterValuesQuantizer _digitalParameterValuesQuantizer;

	/// <inheritdoc />
	public StreamingMecoControls(
		IChannelConfiguration channelConfiguration,
		IModelInputCollection modelInputCollection,
		int changeInDbPerGainPosition,
		double defaultMaximumCompressionRatio,
		IPositionMap<int> positionMapForGains,
		IReadOnlyList<double> maximumGainValues,
		IPositionMap<int> positionMapForMaxOutput,
		IReadOnlyList<double> minimumMaxOutputParameterValues,
		IReadOnlyList<double> maximumMaxOutputParameterValues,
		IReadOnlyList<double> maximumMaxOutputValues,
		IParameterValueProviderFactory parameterValueProviderFactory,
		IAdjustmentFactory adjustmentFactory,
		IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer,
		IParameterAvailabilityProvider parameterAvailabilityProvider,
		IMecoControlsParameterIdentifierProvider parameterIdentifierProvider,
		Logger logger,
		IMecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper mecoAdjustmentCreationHelper)
			: base(
				MecoModelInputSource.Streaming,
				channelConfiguration,
				modelInputCollection,
				null, // mpoBoostCurrentLimitsValues: streaming models no MPO boost
				0, // mpoBoostOffsetInDecibels
				changeInDbPerGainPosition,
				defaultMaximumCompressionRatio,
				positionMapForGains,
				maximumGainValues,
				positionMapForMaxOutput,
				minimumMaxOutputParameterValues,
				maximumMaxOutputParameterValues,
				maximumMaxOutputValues,
				parameterValueProviderFactory,
				adjustmentFactory,
				digitalParameterValuesQuantizer: digitalParameterValuesQuantizer,
				parameterAvailabilityProvider,
				parameterIdentifierProvider,
				isOutputReferredOclSupported: false,
				logger,
				mecoAdjustmentCreationHelper,
				isPiccolo: true) // the streaming feature is made for Piccolo platforms only
	{
		_digitalParameterValuesQuantizer = digitalParameterValuesQuantizer.ThrowIfNull(nameof(digitalParameterValuesQuantizer));

		// With no maximum applied volume parameter, no calculator is created and the field stays
		// null.
		if (string.IsNullOrEmpty(ParameterIdentifierProvider.MaximumAppliedVolume.Name))
		{
			return;
		}

		_maximumAppliedVolumeCalculator =
			new StreamingMaximumAppliedVolumeCalculator(
				AllGains,
				parameterValueProviderFactory,
				channelConfiguration.MecoProductChannels,
				ParameterIdentifierProvider.MaximumAppliedVolume,
				logger);
	}

	/// <inheritdoc />
	public override bool GetIsDedicatedMusicEnabled()
	{
		return false;
	}

	/// <inheritdoc/>
	public override EnvironmentName GetCurrentEnvironment()
	{
		return EnvironmentName.Streaming;
	}

	/// <inheritdoc />
	public override FittingFormulaName GetCurrentFittingFormula()
	{
		var streamingPresetIndex = _environmentsFeature.GetStarNormalPresetIndex();
		// The formula comes from the preset the environments feature gives as star-normal, and it
		// is null when no fitting configuration is injected.
		return _fittingConfigurationFeature?.GetFittingFormulaForPreset(streamingPresetIndex);
	}

	/// <inheritdoc/>
	public override bool AffectsReserveGain => false;

	/// <inheritdoc/>
	public override IReadOnlyList<double> ExpansionRatio =>
		Enumerable.Repeat<double>(0, ChannelConfiguration.MecoFirmwareChannelCount)
			.AsReadOnlyList();

	/// <inheritdoc/>
	protected override bool SkipGainConstraints => false;

	/// <inheritdoc/>
	protected override bool SkipCompressionRatio3Updates =>
		_deserializationNotifier?.IsDeserializing ?? false;

	/// <inheritdoc/>
	protected override IMusicFeaturePreset MusicFeaturePreset => null;

	/// <inheritdoc/>
	public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
	{
		// The old maximum is read before GainMaximumValue is replaced; the shift uses only the
		// first channel's value.
		var oldGainMaximumValue = GainMaximumValue[0];
		var gainMaxPosition =
			GainSoft[0].PositionMap.OrderedPositions.Count - 1;
		var newGainMaximum =
			_mecoFeature.GetMaximumMecoGainParameterValues(newHearingAidConfiguration);
		GainMaximumValue = newGainMaximum;
		// The change in maximum gain is turned into whole gain positions; for example a rise from
		// 40 to 50 dB at 2 dB per position moves every soft gain up 5 positions.
		var streamingMaxGainPositionChange = Convert.ToInt32(
			(newGainMaximum[0] - oldGainMaximumValue) / ChangeInDbPerGainPosition);
		foreach (var c in UnconstrainedGainSoft)
		{
			// The shifted position is held between 0 and the last index of the first soft gain's
			// position map, then moved to the closest enabled position.
			var newPosition = (c.Position + streamingMaxGainPositionChange).LimitByBounds(
				0, gainMaxPosition);
			c.SetClosestEnabledPosition(newPosition);
		}

		foreach (var outputTranslator in GainTranslators)
		{
			// Translators get the new maximum so that later gain values are limited by the new
			// hardware.
			outputTranslator.AbsoluteMaximumValues = newGainMaximum;
		}

		var newOclThresholdMaximumValues =
			_matrixDefiningParameterValuesProvider.GetMaximumMaxOutputParameterValues(
				newHearingAidConfiguration, _firmwareConfigurationVersion);
		// True asks for the max output positions to shift to match the new OCL threshold maximums.
		UpdateOclThresholdMaximumValuesInternal(newOclThresholdMaximumValues, true);
	}

	/// <summary>
	/// Updates the ocl threshold maximum parameter values based on the config of the new matrix and if needed fittings will
	/// shift their up value based on the new maximum
	/// </summary>
	/// <param name="oclThresholdMaximumValues">The new updated maximum parameter values</param>
	/// <param name="shouldAdjustPositionsBasedOnUpdatedMaximumValues">If true, then each compression threshold (and linked upper kneepoint)
	///     values are checked to see if they are still valid</param>
	private void UpdateOclThresholdMaximumValuesInternal(
		IReadOnlyList<double> oclThresholdMaximumValues,
		bool shouldAdjustPositionsBasedOnUpdatedMaximumValues)
	{
		// The maximums are quantized first, so that the position shift and the translators both
		// use values the device can hold.
		var quantizedMaximumValues = MecoControlsBase.QuantizeMaximumValues(oclThresholdMaximumValues, ParameterIdentifierProvider.MaxOutputParameter,
			_digitalParameterValuesQuantizer);

		if (shouldAdjustPositionsBasedOnUpdatedMaximumValues)
		{
			// The old maximums are read before QuantizedOclThresholdMaximumValue is replaced at
			// the end of this method.
			var originalOclThresholdMaximumValue = OclThresholdMaximumValue;
			// Every max output entry is shifted.
			for (var thresholdIndex = 0; thresholdIndex < MaxOutput.Count; thresholdIndex++)
			{
				var maxOutput = this.MaxOutput[thresholdIndex];
				var maxPosition = maxOutput.PositionMap.OrderedPositions.Count - 1;
				var averageMaximumChange = 0.0;

				foreach (var firmwareChannelIndex in ChannelConfiguration.MecoProductChannels[thresholdIndex].FirmwareChannelIndexes)
				{
					// This is old minus new, so a lower new maximum gives a positive change. For
					// example, maximums of 100 and 110 falling to 96 and 104 average 5 dB, which
					// at 2 dB per position moves the position up 2 after Convert's rounding.
					averageMaximumChange += originalOclThresholdMaximumValue[firmwareChannelIndex] - quantizedMaximumValues[firmwareChannelIndex];
				}
				// The change is averaged over the firmware channels grouped under this product
				// channel.
				averageMaximumChange /= Convert.ToDouble(ChannelConfiguration.MecoProductChannels[thresholdIndex].FirmwareChannelIndexes.Count);

				// The max output shift uses the gain step in dB per position.
				var maxOutputPositionChange = Convert.ToInt32(
					averageMaximumChange / ChangeInDbPerGainPosition);
				var updatedPosition =
					(maxOutput.Position + maxOutputPositionChange).LimitByBounds(
						0, maxPosition);
				maxOutput.Position = updatedPosition;
			}
		}

		foreach (var outputTranslator in OutputTranslators)
		{
			outputTranslator.AbsoluteMaximumValues = quantizedMaximumValues;
		}

		// This is set last, after the position shift has read the old maximums.
		QuantizedOclThresholdMaximumValue = quantizedMaximumValues;
	}
}
