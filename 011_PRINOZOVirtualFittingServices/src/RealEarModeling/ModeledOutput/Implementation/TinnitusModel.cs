using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Provides access to modeled output related to tinnitus therapy outputs.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.ITinnitusModel" />
    public class TinnitusModel : ITinnitusModel
    {
        #region Fields

        /// <summary>
        /// Fixed dB terms of the digital-to-acoustic offset; every band gets them.
        /// </summary>
        private const double TinnitusReferenceLevelInDb = -41.75;
        private const double SpectrumCorrectionScalarInDb = 74.0;

        private readonly IModelInputCircuitData _modelInputCircuitData;
        private readonly IModelInputReceiverData _modelInputReceiverData;
        private readonly IModelInputAcousticPlumbingData _modelInputAcousticPlumbing;
        private readonly IReadOnlyList<IChannel> _tinnitusChannelCollection;
        /// <summary>
        /// Must be greater than zero in use: at 0 the firmware correction -10·log10(0) becomes
        /// positive infinity.
        /// </summary>
        private readonly int _tinnitusFirmwareChannelCount;
        private readonly IModelInputTinnitusStimulus _modelInputTinnitusStimulus;

        /// <summary>
        /// Cleared by OnModelChanged so the next query rebuilds the band averages and offsets.
        /// </summary>
        private bool _modelInitialized;
        private readonly ITinnitusBandWidthCalculator _tinnitusBandWidthCalculator;
        private readonly ITinnitusModelInputCalculator _tinnitusModelInputCalculator;
        private IReadOnlyList<double> _bandAverageResponses;
        private IReadOnlyList<double> _digitalToAcousticOffsets;
        private Spectrum _modelInputResponse;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Initializes a new instance of the <see cref="TinnitusModel"/> class.
        /// </summary>
        /// <param name="modelInputReceiverData">The receiver configuration data required for tinnitus translations.</param>
        /// <param name="modelInputCircuitData">The circuit (sound path) configuration data required for tinnitus translations.</param>
        /// <param name="tinnitusChannelCollection">The tinnitus channel configuration.</param>
        /// <param name="modelInputAcousticPlumbing">The acoustic plumbing configuration for the current fitting.</param>
        /// <param name="tinnitusFirmwareChannelCount">The firmware based number of tinnitus (noise) channels.</param>
        /// <param name="tinnitusBandWidthCalculator">The tinnitus band width calculator instance.</param>
        /// <param name="modelInputTinnitusStimulus">The tinnitus therapy preset configuration settings.</param>
        /// <param name="tinnitusModelInputCalculator">The tinnitus model input calculator.</param>
        public TinnitusModel(
            IModelInputReceiverData modelInputReceiverData,
            IModelInputCircuitData modelInputCircuitData,
            IReadOnlyList<IChannel> tinnitusChannelCollection,
            IModelInputAcousticPlumbingData modelInputAcousticPlumbing,
            int tinnitusFirmwareChannelCount,
            ITinnitusBandWidthCalculator tinnitusBandWidthCalculator,
            IModelInputTinnitusStimulus modelInputTinnitusStimulus,
            ITinnitusModelInputCalculator tinnitusModelInputCalculator)
        {
            _modelInputReceiverData = modelInputReceiverData.ThrowIfNull(nameof(modelInputReceiverData));
            _modelInputCircuitData = modelInputCircuitData.ThrowIfNull(nameof(modelInputCircuitData));
            _modelInputAcousticPlumbing = modelInputAcousticPlumbing.ThrowIfNull(nameof(modelInputAcousticPlumbing));
            _tinnitusChannelCollection = tinnitusChannelCollection.ThrowIfNull(nameof(tinnitusChannelCollection));
            _tinnitusFirmwareChannelCount = tinnitusFirmwareChannelCount.ThrowIfNegative(nameof(tinnitusFirmwareChannelCount));
            _tinnitusBandWidthCalculator = tinnitusBandWidthCalculator.ThrowIfNull(nameof(tinnitusBandWidthCalculator));
            _tinnitusModelInputCalculator = tinnitusModelInputCalculator.ThrowIfNull(nameof(tinnitusModelInputCalculator));
            _modelInputTinnitusStimulus = modelInputTinnitusStimulus.ThrowIfNull(nameof(modelInputTinnitusStimulus));

            _modelInputAcousticPlumbing.ModelChanged += ModelInputAcousticPlumbingModelChanged;
            _modelInputReceiverData.ModelChanged += ModelInputReceiverDataModelChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the modeled tinnitus stimulus in 2cc.
        /// </summary>
        /// <param name="presetIndex">Index of the tinnitus therapy preset.</param>
        /// <returns>
        /// The <see cref="Spectrum"/> instance containing modeled tinnitus stimulus in 2cc.
        /// </returns>
        public Spectrum GetModeledTinnitusStimulusIn2cc(int presetIndex)
        {
            // Keyed by center frequency, so two channels with the same center frequency make Add
            // throw.
            var modelIn2ccValues = new Dictionary<int, double>();

            for (var i = 0; i < _tinnitusChannelCollection.Count; i++)
            {
                // Channel i is paired with band i of the preset's sub-band shaping, so that list
                // must be at least as long as the channel collection.
                modelIn2ccValues.Add(_tinnitusChannelCollection[i].ModelCenterFrequency, GetStimulusLevelIn2cc(presetIndex, i));
            }

            // Dictionary enumeration order is not guaranteed, but keys and values are read from
            // the same unmodified dictionary and stay paired.
            return new Spectrum(modelIn2ccValues.Values, new SpectrumDefinition(modelIn2ccValues.Keys));
        }

        /// <summary>
        /// Gets the stimulus level in 2cc.
        /// </summary>
        /// <param name="presetIndex">Index of the tinnitus therapy preset.</param>
        /// <param name="bandIndex">Index of the specified channel.</param>
        /// <returns>
        /// Stimulus level in 2cc.
        /// </returns>
        public double GetStimulusLevelIn2cc(int presetIndex, int bandIndex)
        {
            // Lazy build on first use, or after a plumbing or receiver change has reset the model.
            if (!_modelInitialized)
            {
                InitializeModel();
            }

            // Get the setup data
            var subBandShaping = _modelInputTinnitusStimulus.TinnitusPresets[presetIndex].TinnitusTherapySubBandShaping.AsReadOnlyList();

            // Calculate the result
            return DigitalToAcousticTranslation(subBandShaping[bandIndex], bandIndex);
        }

        /// <summary>
        /// Gets the digital stimulus level for provided acoustic level and band index.
        /// </summary>
        /// <param name="acousticLevel">The acoustic level.</param>
        /// <param name="bandIndex">Index of the specified channel.</param>
        /// <returns>
        /// Stimulus level.
        /// </returns>
        public int GetDigitalLevel(double acousticLevel, int bandIndex)
        {
            if (!_modelInitialized)
            {
                InitializeModel();
            }

            // The inverse of GetAcousticLevel, rounded to the nearest int with midpoints going to
            // even; 2.5 becomes 2.
            return AcousticToDigitalTranslation(acousticLevel, bandIndex);
        }

        /// <summary>
        /// Gets the acoustic level for provided digital level and band index.
        /// </summary>
        /// <param name="digitalLevel">The digital level.</param>
        /// <param name="bandIndex">Index of the band.</param>
        /// <returns>
        /// Acoustic level.
        /// </returns>
        public double GetAcousticLevel(double digitalLevel, int bandIndex)
        {
            if (!_modelInitialized)
            {
                InitializeModel();
            }

            return DigitalToAcousticTranslation(digitalLevel, bandIndex);
        }

        #endregion

        #region Events

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion

        #region Private Methods

        /// <summary>
        /// Acoustic level equals digital level plus the band's mean input response plus the band's
        /// fixed offset, all in dB.
        /// </summary>
        private double DigitalToAcousticTranslation(double digitalValue, int bandIndex)
        {
            return digitalValue + _bandAverageResponses[bandIndex] +
                   _digitalToAcousticOffsets[bandIndex];
        }

        private int AcousticToDigitalTranslation(double acousticValue, int bandIndex)
        {
            // Convert.ToInt32 throws OverflowException when the result is outside the int range,
            // or is NaN or infinite.
            return Convert.ToInt32(acousticValue - _bandAverageResponses[bandIndex] -
                                   _digitalToAcousticOffsets[bandIndex]);
        }

        /// <summary>
        /// Both lists are indexed by band and hold one entry per tinnitus channel.
        /// </summary>
        private void InitializeModel()
        {
            var withinBandAverageResponses = GetWithinBandAverageResponses();
            _bandAverageResponses = withinBandAverageResponses;

            var digitalToAcousticOffsets = GetDigitalToAcousticOffsets();
            _digitalToAcousticOffsets = digitalToAcousticOffsets;

            _modelInitialized = true;
        }

        private void ModelInputAcousticPlumbingModelChanged(object sender, ModelChangedEventArgs e)
        {
            OnModelChanged(e);
        }

        private void ModelInputReceiverDataModelChanged(object sender, ModelChangedEventArgs e)
        {
            OnModelChanged(e);
        }

        private void OnModelChanged(ModelChangedEventArgs e)
        {
            // Dropping the cached response forces ModelInputResponse to recompute from the current
            // circuit, receiver and plumbing data.
            _modelInputResponse = null;
            _modelInitialized = false;
            // Subscribers are notified only after the cache is cleared, so anything they read back
            // is recomputed.
            ModelChanged?.Invoke(this, e);
        }

        /// <summary>
        /// One value per channel: the mean of the model input response between the channel's low
        /// and high frequency.
        /// </summary>
        private IReadOnlyList<double> GetWithinBandAverageResponses()
        {
            // Get the model input response
            var modelInputResponse = ModelInputResponse;

            // Get the tinnitus response data
            var modelInputTinnitusResponses = new List<double>();
            foreach (var modelInputChannel in _tinnitusChannelCollection)
            {
                var modelInputResponsesPartial = modelInputResponse.GetValuesInFrequencyRange(
                    modelInputChannel.LowFrequency, modelInputChannel.HighFrequency);
                // Average throws if no spectrum frequency falls inside a channel's range.
                modelInputTinnitusResponses.Add(modelInputResponsesPartial.Average());
            }

            return modelInputTinnitusResponses;
        }

        private IReadOnlyList<double> GetDigitalToAcousticOffsets()
        {
            // Get the offsets
            var firmwareCorrection = -10 * Math.Log10(_tinnitusFirmwareChannelCount);
            // For example, with 3 firmware channels: -41.75 - 4.77 = -46.52 dB.
            var digitalToCorrectedAcousticOffset = TinnitusReferenceLevelInDb + firmwareCorrection;

            var digitalToAcousticOffsets = new List<double>();
            for (var i = 0; i < _tinnitusChannelCollection.Count; i++)
            {
                var channel = _tinnitusChannelCollection[i];
                // A band of width 0 gives log10(0), which is negative infinity, and the offset
                // becomes infinite.
                var bandWidthInFrequency = channel.HighFrequency - channel.LowFrequency;
                var bandWidthTinnitus = _tinnitusBandWidthCalculator.GetWidthOfTinnitusBand(i, bandWidthInFrequency);
                var bandWidthCorrectionGain = 10 * Math.Log10(bandWidthTinnitus);
                // For example, band 1 from 1000 to 2000 Hz with 3 firmware channels: -46.52 + 74 +
                // 30 = 57.48 dB.
                var digitalToAcousticOffset = digitalToCorrectedAcousticOffset + SpectrumCorrectionScalarInDb + bandWidthCorrectionGain;
                digitalToAcousticOffset += _tinnitusBandWidthCalculator.GetBandWidthCorrection(i);
                digitalToAcousticOffsets.Add(digitalToAcousticOffset);
            }

            return digitalToAcousticOffsets;
        }

        /// <summary>
        /// Computed once and cached until a model change clears it.
        /// </summary>
        private Spectrum ModelInputResponse =>
        ThreadSafe.LazyInit(ref _modelInputResponse, () =>
        {
            var modelResponse = _tinnitusModelInputCalculator.GetTinnitusModelInput(_modelInputCircuitData, _modelInputReceiverData);
            // Plumbing gain is optional; without it the response is the circuit plus the receiver
            // only.
            if (_modelInputAcousticPlumbing.AcousticPlumbingItemGain != null)
            {
                return modelResponse + _modelInputAcousticPlumbing.AcousticPlumbingItemGain;
            }

            return modelResponse;
        });

        #endregion
    }
}
