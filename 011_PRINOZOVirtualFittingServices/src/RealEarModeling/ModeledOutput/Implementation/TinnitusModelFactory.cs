using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Provides a <see cref="ITinnitusModel" /> instance for tinnitus modeled outputs.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.ITinnitusModelFactory" />
    public class TinnitusModelFactory : ITinnitusModelFactory
    {
        #region Fields

        /// <summary>
        /// Passed on to every model this factory creates.
        /// </summary>
        private readonly ITinnitusModelInputCalculator _tinnitusModelInputCalculator;
        private readonly ITinnitusBandWidthCalculator _tinnitusBandWidthCalculator;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Initializes a new instance of the <see cref="TinnitusModelFactory"/> class.
        /// </summary>
        /// <param name="tinnitusBandWidthCalculator">The tinnitus band width calculator instance.</param>
        /// <param name="tinnitusModelInputCalculator">The tinnitus model input calculator.</param>
        public TinnitusModelFactory(
            ITinnitusBandWidthCalculator tinnitusBandWidthCalculator,
            ITinnitusModelInputCalculator tinnitusModelInputCalculator)
        {
            // The checks come before assignment, so a half-built factory is never left behind.
            tinnitusBandWidthCalculator.ThrowIfNull(nameof(tinnitusBandWidthCalculator));
            tinnitusModelInputCalculator.ThrowIfNull(nameof(tinnitusModelInputCalculator));

            _tinnitusBandWidthCalculator = tinnitusBandWidthCalculator;
            _tinnitusModelInputCalculator = tinnitusModelInputCalculator;
        }

        #endregion

        #region ITinnitusModelFactory Implementation

        /// <summary>
        /// Creates the tinnitus model instance for provided electro-acoustic model.
        /// </summary>
        /// <param name="modelInputReceiverData">The receiver configuration data required for tinnitus translations.</param>
        /// <param name="modelInputCircuitData">The circuit (sound path) configuration data required for tinnitus translations.</param>
        /// <param name="modelInputAcousticPlumbing">The acoustic plumbing configuration for the current fitting.</param>
        /// <param name="tinnitusChannelCollection">The tinnitus channel configuration.</param>
        /// <param name="tinnitusFirmwareChannelCount">The firmware based number of tinnitus (noise) channels.</param>
        /// <param name="modelInputTinnitusStimulus">The tinnitus therapy preset configuration settings.</param>
        /// <returns>
        /// The <see cref="ITinnitusModel" /> instance which provides tinnitus modeled outputs based on the
        /// provided configuration settings.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Tinnitus preset.</exception>
        public ITinnitusModel CreateTinnitusModel(
            IModelInputReceiverData modelInputReceiverData,
            IModelInputCircuitData modelInputCircuitData,
            IModelInputAcousticPlumbingData modelInputAcousticPlumbing,
            IReadOnlyList<IChannel> tinnitusChannelCollection,
            int tinnitusFirmwareChannelCount,
            IModelInputTinnitusStimulus modelInputTinnitusStimulus)
        {
            // Acoustic plumbing is not checked here; a null value is still rejected by the
            // TinnitusModel constructor.
            modelInputReceiverData.ThrowIfNull(nameof(modelInputReceiverData));
            modelInputCircuitData.ThrowIfNull(nameof(modelInputCircuitData));
            tinnitusChannelCollection.ThrowIfNull(nameof(tinnitusChannelCollection));
            // Zero passes this check but later gives an infinite firmware correction inside the
            // model.
            tinnitusFirmwareChannelCount.ThrowIfNegative(nameof(tinnitusFirmwareChannelCount));
            modelInputTinnitusStimulus.ThrowIfNull(nameof(modelInputTinnitusStimulus));

            // Each call creates a new model that subscribes to the plumbing and receiver change
            // events.
            return new TinnitusModel(modelInputReceiverData, modelInputCircuitData, tinnitusChannelCollection,
                modelInputAcousticPlumbing, tinnitusFirmwareChannelCount,
                _tinnitusBandWidthCalculator, modelInputTinnitusStimulus, _tinnitusModelInputCalculator);
        }

        #endregion
    }
}
