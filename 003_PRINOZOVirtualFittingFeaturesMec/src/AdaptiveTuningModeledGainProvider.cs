using System;
using System.Linq;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// This class's only responsibility is to provide the Star Normal's and Star Loud's modeled 
    /// gain used by Adaptive Tuning. It uses the ModelingResponseService and exposes a method 
    /// when given a product channel ID it returns a dictionary with gain rules keyed by the 
    /// input stimulus. Internally keeps a cached copy of the modeled response to Star Normal 
    /// and Star Loud and updates it when the model changes.
    /// </summary>
    public class AdaptiveTuningModeledGainProvider : IAdaptiveTuningModeledGainProvider
    {
        private readonly Func<int>                            _presetIndexFunc;
        private readonly IModelingResponseService             _modelingResponseService;
        private readonly IReadOnlyList<IChannel>              _productChannels;
        private          IReadOnlyDictionary<int, Spectrum>   _modeledGainPerInputLevel;

        private readonly Dictionary<int, AdaptiveTuningGain> _gainToInputLevelMap;
        private bool _modelChanged = true;
        private int _modeledGainPresetIndex;

        public AdaptiveTuningModeledGainProvider(IModelingResponseService modelingResponseService, IReadOnlyList<IProductChannel> productChannels,
            Func<int> presetIndexFunc)
        {
            _presetIndexFunc = presetIndexFunc.ThrowIfNull(nameof(presetIndexFunc));
            _modelingResponseService = modelingResponseService.ThrowIfNull(nameof(modelingResponseService));
            _productChannels = productChannels.ThrowIfNull(nameof(productChannels));

            // Maps each requested input level in dB SPL to its band: 50 is soft, 65 normal and 80
            // loud.
            _gainToInputLevelMap = new Dictionary<int, AdaptiveTuningGain>
            {
                {50, AdaptiveTuningGain.Soft},
                {65, AdaptiveTuningGain.Normal},
                {80, AdaptiveTuningGain.Loud}
            };

            // The provider never unsubscribes, so the service keeps it alive for the service's
            // whole lifetime.
            _modelingResponseService.ModelChanged += OnModelingResponseServiceModelChanged;
        }

        /// <summary>
        /// Provides Star Normal's and Star Loud's modeled gain for a provided product channel index as a dictionary of gain ratings and input levels.
        /// </summary>
        public Dictionary<AdaptiveTuningGain, double> GetModeled2ccGainsForProductChannel(int productChannelIndex) 
        {
            // The response is cached and refetched after a model change or a change of the preset
            // index, so all channels read from one fetch of the current preset.
            var presetIndex = _presetIndexFunc();
            if (_modelChanged || presetIndex != _modeledGainPresetIndex) {
                _modeledGainPerInputLevel = _modelingResponseService.GetModeledResponse(presetIndex, new[] { 50, 65, 80 }, CouplerMode.TwoCc, LevelUnit.dBSPL,
                    InputStimulusType.Speech, skipResponseSmoothing: false);
                _modeledGainPresetIndex = presetIndex;
            }
            // Cleared only after the fetch, so a fetch that throws leaves the flag set and the
            // next call tries again.
            _modelChanged = false;

            IChannel productChannel = _productChannels[productChannelIndex];

            // Each band's value is the mean of the modeled levels within the channel's frequency
            // range; for example, 20, 22 and 24 give 22.
            return _modeledGainPerInputLevel.ToDictionary(kvp => _gainToInputLevelMap[kvp.Key],
                kvp => kvp.Value.GetValuesInFrequencyRange(productChannel.LowFrequency, productChannel.HighFrequency).Average());
        }

        /// <summary>
        /// Only flags the cache as stale; the fetch is deferred to the next request for gains.
        /// </summary>
        private void OnModelingResponseServiceModelChanged(object sender, ModelChangedEventArgs e) => _modelChanged = true;
    }
}
