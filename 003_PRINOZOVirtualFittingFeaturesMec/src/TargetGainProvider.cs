using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// Gives the target 2cc gain level for a given preset, ILC, and product channel index
    /// </summary>
    public class TargetGainProvider : ITargetGainProvider
    {
        private readonly ITargetGenerationService _targetGenerationService;
        private readonly IReadOnlyList<IProductChannel> _productChannels;
        private readonly IMecoFeaturePreset _mecoFeaturePreset;
        private readonly int _presetIndex;
        /// <summary>
        /// All three input levels are generated in one request, so a single cached target can
        /// answer any of these categories without regenerating.
        /// </summary>
        private readonly Dictionary<InputLevelCategory, int> _inputLevelMap = new Dictionary<InputLevelCategory, int>() { { InputLevelCategory.Soft, 50 }, { InputLevelCategory.Moderate, 65 }, { InputLevelCategory.Loud, 80 } };
        private readonly SpectrumDefinition _modelCenterFrequencies;

        /// <summary>
        /// Null until the first call; the call always generates the target then, because _changed
        /// starts true.
        /// </summary>
        private ITarget _target;
        private bool _changed = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetGainProvider" /> class.
        /// </summary>
        /// <param name="targetGenerationService">The target generation service.</param>
        /// <param name="productChannels">The product channels.</param>
        /// <param name="firmwareChannels">The firmware channels.</param>
        /// <param name="mecoFeaturePreset">The meco feature preset.</param>
        /// <param name="presetIndex">Index of the preset.</param>
        public TargetGainProvider(ITargetGenerationService targetGenerationService, IReadOnlyList<IProductChannel> productChannels, IReadOnlyList<IChannel> firmwareChannels, IMecoFeaturePreset mecoFeaturePreset, int presetIndex)
        {
            _targetGenerationService = targetGenerationService.ThrowIfNull(nameof(targetGenerationService));
            _productChannels = productChannels.ThrowIfNull(nameof(productChannels));
            _mecoFeaturePreset = mecoFeaturePreset.ThrowIfNull(nameof(mecoFeaturePreset));
            _presetIndex = presetIndex;
            _modelCenterFrequencies = new SpectrumDefinition(firmwareChannels.Select(a => a.ModelCenterFrequency));

            // A change event without a preset index invalidates every provider; one that names a
            // preset invalidates only the provider for that preset.
            _targetGenerationService.Changed += (sender, args) =>
            {
                if (!args.PresetIndex.HasValue || args.PresetIndex.Value == presetIndex)
                {
                    _changed = true;
                }
            };

            // Max output positions affect the generated target, so any change marks the cached
            // target stale.
            foreach (var controlAdjustment in _mecoFeaturePreset.MaxOutput)
            {
                controlAdjustment.PositionChanged += (sender, args) =>
                {
                    _changed = true;
                };
            }
        }

        /// <summary>
        /// Gets the target average2cc gain level in dB for a given ILC and product channel index.
        /// </summary>
        /// <param name="inputLevelCategory">The input level category.</param>
        /// <param name="productChannelIndex">Index of the twin channel.</param>
        /// <returns>Gain level in dB.</returns>
        public double GetTargetAverage2ccGainLevel(InputLevelCategory inputLevelCategory, int productChannelIndex)
        {
            if (_changed)
            {
                // Regeneration is lazy: several change events between calls cost only one
                // generation on the next read.
                // Asked in the terms of the modeled 2cc gain it is compared with (ModeledResponseProvider).
                _target = _targetGenerationService.GenerateTarget(_presetIndex, _inputLevelMap.Values.ToArray(), CouplerMode.TwoCc, LevelUnit.dBHL, InputStimulusType.PureTone);
                _changed = false;
            }

            // The output spectrum (a pure-tone target has one for every bandwidth) is resampled
            // onto the firmware model center frequencies, so the product channel's frequency range
            // selects firmware-channel points.
            var targetGain = _target[inputLevelCategory].GetOutputSpectrum().AdaptWithInterpolation(_modelCenterFrequencies);

            var productChannel = _productChannels[productChannelIndex];
            // Averaged over model center frequencies that fall within the product channel's
            // frequency range; Average throws if no frequency falls inside that range.
            return targetGain.GetValuesInFrequencyRange(productChannel.LowFrequency, productChannel.HighFrequency).Average();
        }
    }
}
