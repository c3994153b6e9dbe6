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
    /// Provides all properties associated with the tinnitus bands and their integer parameter values.
    /// </summary>
    public class TinnitusBandGainProviderSsi : ITinnitusBandGainProvider
    {
        /// <summary>
        /// The minimum tinnitus therapy parameter values.
        /// </summary>
        private readonly IReadOnlyList<int> _minimumTinnitusTherapyParameterValue;

        /// <summary>
        /// The maximum tinnitus therapy parameter values.
        /// </summary>
        private readonly IReadOnlyList<int> _maximumTinnitusTherapyParameterValue;

        /// <summary>
        /// Band parameter value provider.
        /// </summary>
        private readonly IParameterValueProvider<IList<int>> _tinnitusBandParameterValueProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TinnitusBandGainProviderSsi"/> class.
        /// </summary>
        /// <param name="absoluteMaximumBandValues">Identifies the maximum dB of each tinnitus therapy band.</param>
        /// <param name="tinnitusReserveOutputProvider">The tinnitus reserve output provider.</param>
        /// <param name="positionMapForBands">The tinnitus therapy band adjustment position maps.</param>
        /// <param name="parameterIdentifier">The parameter identifier of all the bands.</param>
        /// <param name="minimumTinnitusTherapyParameterValue">The minimum tinnitus therapy parameter values.</param>
        /// <param name="maximumTinnitusTherapyParameterValue">The maximum tinnitus therapy parameter values.</param>
        /// <param name="parameterValueProviderFactory">The parameter value provider factory.</param>
        /// <param name="adjustmentFactory">The adjustment factory.</param>
        /// <param name="tinnitusChannels">The tinnitus channels.</param>
        /// <param name="tinnitusFirmwareChannelCount">The tinnitus channel count in firmware.</param>
        /// <param name="presetIndex">The preset index.</param>
        /// <param name="logger">Used to construct unique categories on the new and existing Adjustments.</param>
        public TinnitusBandGainProviderSsi(
            IReadOnlyList<int> absoluteMaximumBandValues,
            ITinnitusReserveOutputProvider tinnitusReserveOutputProvider,
            IPositionMap<int> positionMapForBands,
            ParameterIdentifier parameterIdentifier,
            IReadOnlyList<int> minimumTinnitusTherapyParameterValue,
            IReadOnlyList<int> maximumTinnitusTherapyParameterValue,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IAdjustmentFactory adjustmentFactory,
            IReadOnlyList<IProductChannel> tinnitusChannels,
            int tinnitusFirmwareChannelCount,
            int presetIndex,
            Logger logger)
        {
            positionMapForBands.ThrowIfNull(nameof(positionMapForBands));
            // parameterValueProviderFactory is not null-checked here, unlike in the Piccolo
            // provider, so a null factory fails later with NullReferenceException.
            MaximumBandValues = absoluteMaximumBandValues.ThrowIfNull(nameof(absoluteMaximumBandValues));
            _minimumTinnitusTherapyParameterValue = minimumTinnitusTherapyParameterValue.ThrowIfNull(nameof(minimumTinnitusTherapyParameterValue));
            _maximumTinnitusTherapyParameterValue = maximumTinnitusTherapyParameterValue.ThrowIfNull(nameof(maximumTinnitusTherapyParameterValue));
            ICategorizedLogger logCategorization = logger.BindCategory("TinnitusFeaturePreset");

            // One band adjustment is created per tinnitus channel, all sharing the same position
            // map; the channel count must not exceed the number of absolute maximum values.
            Bands = tinnitusChannels.SelectToReadOnlyList(adjustment => adjustmentFactory.CreateAdjustment(
                positionMapForBands,
                nameof(ITinnitusFeaturePreset),
                nameof(ITinnitusFeaturePreset.Bands),
                presetIndex,
                logCategorization));

            _tinnitusBandParameterValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<IList<int>>(
                parameterIdentifier,
                ParameterPermission.ReadWrite,
                false);

            // The calculator holds its own copy of the maxima, so they must only be changed
            // through UpdateAbsoluteMaximumValues.
            BandAndParameterValueCalculator = new TinnitusBandAndParameterValueCalculatorForSsi(
                MaximumBandValues.ToArray(),
                tinnitusReserveOutputProvider,
                _tinnitusBandParameterValueProvider,
                Bands);
        }

        public ITinnitusBandAndParameterValueCalculator BandAndParameterValueCalculator { get; private set; }

        /// <summary>
        /// Gets the tinnitus therapy band adjustments.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment<int>> Bands { get; private set; }

        /// <summary>
        /// Gets the bandShaping values.
        /// </summary>
        public IEnumerable<int> TinnitusTherapySubBandShaping => _tinnitusBandParameterValueProvider.ParameterValue;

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
            // The length must match the current maxima, otherwise the calculator throws after
            // MaximumBandValues has already been replaced.
            BandAndParameterValueCalculator.CalculateTinnitusBandPositionsOnAbsoluteMaxChanged(MaximumBandValues);
        }
    }
}
