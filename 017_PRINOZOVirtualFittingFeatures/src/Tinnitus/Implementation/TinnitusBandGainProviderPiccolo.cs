using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    /// <summary>
    /// Provides all properties associated with the tinnitus bands and their parameter values for <see cref="TinnitusFeaturePresetViewModelPiccolo"/>.
    /// </summary>
    public class TinnitusBandGainProviderPiccolo : ITinnitusBandGainProvider
    {
        /// <summary>
        /// The minimum tinnitus therapy parameter values.
        /// </summary>
        private readonly IReadOnlyList<double> _minimumTinnitusTherapyParameterValue;

        /// <summary>
        /// The maximum tinnitus therapy parameter values.
        /// </summary>
        private readonly IReadOnlyList<double> _maximumTinnitusTherapyParameterValue;

        /// <summary>
        /// Band parameter value provider.
        /// </summary>
        private readonly IParameterValueProvider<IList<double>> _tinnitusBandParameterValueProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TinnitusBandGainProviderPiccolo"/> class.
        /// </summary>
        /// <param name="absoluteMaximumBandValues">Identifies the maximum dB of each tinnitus therapy band.</param>
        /// <param name="tinnitusReserveOutputProvider">The tinnitus reserve output provider.</param>
        /// <param name="positionMapForBands">The tinnitus therapy band adjustment position maps.</param>
        /// <param name="bandParameterIdentifier">The parameter identifier of all the bands.</param>
        /// <param name="minimumTinnitusTherapyParameterValue">The minimum tinnitus therapy parameter values.</param>
        /// <param name="maximumTinnitusTherapyParameterValue">The maximum tinnitus therapy parameter values.</param>
        /// <param name="parameterValueProviderFactory">The parameter value provider factory.</param>
        /// <param name="adjustmentFactory">The adjustment factory.</param>
        /// <param name="tinnitusChannels">The tinnitus channels.</param>
        /// <param name="tinnitusFirmwareChannelCount">The tinnitus channel count in firmware.</param>
        /// <param name="presetIndex">The preset index.</param>
        /// <param name="logger">Used to construct unique categories on the new and existing Adjustments.</param>
        public TinnitusBandGainProviderPiccolo(
            IReadOnlyList<int> absoluteMaximumBandValues,
            ITinnitusReserveOutputProvider tinnitusReserveOutputProvider,
            IPositionMap<int> positionMapForBands,
            ParameterIdentifier bandParameterIdentifier,
            IReadOnlyList<double> minimumTinnitusTherapyParameterValue,
            IReadOnlyList<double> maximumTinnitusTherapyParameterValue,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IAdjustmentFactory adjustmentFactory,
            IReadOnlyList<IProductChannel> tinnitusChannels,
            int tinnitusFirmwareChannelCount,
            int presetIndex,
            Logger logger)
        {
            positionMapForBands.ThrowIfNull(nameof(positionMapForBands));
            parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
            MaximumBandValues = absoluteMaximumBandValues.ThrowIfNull(nameof(absoluteMaximumBandValues));
            _minimumTinnitusTherapyParameterValue = minimumTinnitusTherapyParameterValue.ThrowIfNull(nameof(minimumTinnitusTherapyParameterValue));
            _maximumTinnitusTherapyParameterValue = maximumTinnitusTherapyParameterValue.ThrowIfNull(nameof(maximumTinnitusTherapyParameterValue));
            ICategorizedLogger logCategorization = logger.BindCategory("TinnitusFeaturePreset");

            // One band adjustment is created per tinnitus channel, all sharing the same position
            // map; the channel object itself is not used. The band count therefore comes from
            // tinnitusChannels, and absoluteMaximumBandValues must have at least that many entries
            // or the calculator constructor throws.
            Bands = tinnitusChannels.SelectToReadOnlyList(adjustment => adjustmentFactory.CreateAdjustment(
                    positionMapForBands,
                    nameof(ITinnitusFeaturePreset),
                    nameof(ITinnitusFeaturePreset.Bands),
                    presetIndex,
                    logCategorization));

            _tinnitusBandParameterValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<IList<double>>(
                bandParameterIdentifier,
                ParameterPermission.ReadWrite,
                false);

            // The calculator gets its own copy of the maxima. Later changes must go through
            // UpdateAbsoluteMaximumValues so the calculator sees the old and new maxima together.
            BandAndParameterValueCalculator = new TinnitusBandAndParameterValueCalculatorForPiccolo(
                MaximumBandValues.ToArray(),
                tinnitusReserveOutputProvider,
                _tinnitusBandParameterValueProvider,
                Bands);
        }

        /// <summary>
        /// The calculator subscribes to the band events itself, so this instance must be created
        /// for the bands to stay in step with the parameter values.
        /// </summary>
        public ITinnitusBandAndParameterValueCalculator BandAndParameterValueCalculator { get; private set; }

        /// <summary>
        /// Gets the tinnitus therapy band adjustments.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment<int>> Bands { get; private set; }

        /// <summary>
        /// Gets the Piccolo bandShaping values.
        /// </summary>
        public IEnumerable<int> TinnitusTherapySubBandShaping => _tinnitusBandParameterValueProvider.ParameterValue.Select(a => Convert.ToInt32(a));

        /// <summary>
        /// Gets the Maximum band values.
        /// </summary>
        public IReadOnlyList<int> MaximumBandValues { get; private set; }

        /// <summary>
        /// Update the maximum values when the fitting changes.
        /// </summary>
        /// <param name="absoluteMaximumValues">The maximum values given a specific fitting value.</param>
        public void UpdateAbsoluteMaximumValues(IReadOnlyList<int> absoluteMaximumValues)
        {
            MaximumBandValues = absoluteMaximumValues;
            // The property is assigned before the calculator runs; the new list must have the same
            // length as the maxima the calculator already holds, or it throws after
            // MaximumBandValues has changed.
            BandAndParameterValueCalculator.CalculateTinnitusBandPositionsOnAbsoluteMaxChanged(MaximumBandValues);
        }
    }
}
