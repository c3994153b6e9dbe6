/*
 * Gives the average modeled 2cc gain over a product channel's frequency band for a preset. It asks
 * the modeling service for a pure-tone response at one fixed input level and caches the resulting
 * spectrum for the last preset requested. The ModelChanged event from the service, or a swap of
 * the service, marks the cache stale. The event is also forwarded to this class's own subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    public class ModeledResponseProvider : IModeledResponseProvider
    {
        /// <summary>
        /// The only input level requested from the service, and also the key used to pick the
        /// spectrum out of its result.
        /// </summary>
        private readonly int _inputLevel;
        IModelingResponseService _modelingResponseService;
        readonly IReadOnlyList<IChannel> _productChannels;

        public ModeledResponseProvider(IModelingResponseService modelingResponseService, IReadOnlyList<IProductChannel> productChannels, int inputLevel)
        {
            this._inputLevel = inputLevel;
            this._modelingResponseService = modelingResponseService.ThrowIfNull(nameof(modelingResponseService));
            this._productChannels = productChannels.ThrowIfNull(nameof(productChannels));
            _modelingResponseService.ModelChanged += OnModelingResponseServiceModelChanged;
        }
        /// <summary>
        /// Starts true so the first call computes the spectrum even for preset 0, which matches the
        /// default value of _modeledGainPresetIndex.
        /// </summary>
        bool _modelChanged = true;
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        private Spectrum _modeledGain;
        private int _modeledGainPresetIndex;
        public double GetModeled2ccAverageGainLevel(int presetIndex, int productChannelIndex)
        {
            // The cache records which preset it was computed for; it is refreshed after a model
            // change, a service swap or a call for another preset.
            if (_modelChanged || presetIndex != _modeledGainPresetIndex)
            {
                // Only one input level is requested, so the result is indexed by that same level.
                _modeledGain = _modelingResponseService.GetModeledResponse(presetIndex, new[] { _inputLevel }, CouplerMode.TwoCc, LevelUnit.dBHL, InputStimulusType.PureTone, false)[_inputLevel];
                _modeledGainPresetIndex = presetIndex;
            }
            // Cleared only after a possible refresh, so the next call for the same preset reuses
            // the cached spectrum.
            _modelChanged = false;
            // productChannelIndex selects the channel whose LowFrequency to HighFrequency range is
            // averaged from the cached spectrum.
            var productChannel = (_productChannels[productChannelIndex]);
            return _modeledGain.GetValuesInFrequencyRange(lowFrequency: productChannel.LowFrequency, highFrequency: productChannel.HighFrequency).Average();
        }

        public void UpdateModelingResponseService(IModelingResponseService modelingResponseService)
        {
            modelingResponseService.ThrowIfNull(nameof(modelingResponseService));
            // Detaches from the old service before the swap, so its events no longer mark this
            // cache stale.
            _modelingResponseService.ModelChanged -= OnModelingResponseServiceModelChanged;
            this._modelingResponseService = modelingResponseService;
            _modelingResponseService.ModelChanged += OnModelingResponseServiceModelChanged;
            // The cached spectrum came from the old service, so the next call must recompute it.
            _modelChanged = true;
        }

        /// <summary>
        /// Marks the cache stale first, then forwards the same event arguments with this provider
        /// as the sender.
        /// </summary>
        void OnModelingResponseServiceModelChanged(object sender, ModelChangedEventArgs e)
        {
            _modelChanged = true;
            ModelChanged?.Invoke(this, e);
        }
    }
}
