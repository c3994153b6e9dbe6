using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Tinnitus;

namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    /// <summary>
    /// Implementation of <see cref="ISoundpointFirmwareFeatureParameterProvider"/>
    /// Provides the initial parameter values for the MECO compression feature when a sounpoint session is started.
    /// </summary>
    public class SoundpointCompressionFirmwareFeatureParameterProvider : ISoundpointFirmwareFeatureParameterProvider
    {
        /// <summary>
        /// The IFitting service used to access the Tinnitus Feature.
        /// </summary>
        [NeedsDependency(Required = false)]
        private ITinnitusFeature _tinnitusFeature;
        
        /// <summary>
        /// The AEC feature used to access its presets.
        /// </summary>
        [NeedsDependency(Required = false)]
        private IAdvancedEnvironmentClassificationFeature _aecFeature;

        /// <summary>
        /// The Frequency Translation feature used to access its presets.
        /// </summary>
        [NeedsDependency(Required = false)]
        private IFrequencyTranslationFeature _frequencyTranslationFeature;

        /// <inheritdoc />
        public DigitalInstrumentValues GetInitialParameters(int presetIndex)
        {
            // Every parameter is initialized to 0; an empty result makes the service skip the
            // device write.
            var initialParameters = new DigitalInstrumentValues();

            // Initialize the TinnitusTherapyEnable parameter when the stimulus and frequency translation are both enabled.
            if (_tinnitusFeature?.FeaturePresets[presetIndex].IsStimulusEnabled() == true &&
                (_frequencyTranslationFeature?.FeaturePresets[presetIndex].IsFrequencyTranslationEnabled.Position ?? false))
            {
                initialParameters
                    .Add(new ParameterIdentifier("TinnitusTherapyEnable"), 0);
            }
            
            // Initialize the EnvAdaptMusicEnabledFlag if MusicGainAdaptationStrength is not null.
            if ((_aecFeature?.FeaturePresets[presetIndex].MusicGainAdaptationStrength) != null)
            {
                initialParameters
                    .Add(new ParameterIdentifier("EnvAdaptMusicEnabledFlag"), 0);
            }

            return initialParameters;
        }
    }
}
