/*
 * Maps feature parameters to firmware parameter identifiers. Each one is either a flat name or a
 * scope-plus-name form, chosen by three flags the constructor derives once from the firmware
 * configuration version. Every property builds a new identifier on each read, and the flags never
 * change afterwards.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    public class MecoFeatureParameterIdentifierProvider : IMecoFeatureParameterIdentifierProvider
    {
        private readonly bool _isPiccolo;
        private readonly bool _isNewCompressorExpander;

        private readonly bool _isEqualizerChannelMappingSupported;
        public MecoFeatureParameterIdentifierProvider(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            _isPiccolo = firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            _isNewCompressorExpander = firmwareConfigurationVersion.IsNewCompressorSupported;
            // The comparison is strictly greater than, so a version equal to 20.1.1.105.0 leaves
            // the flag false.
            _isEqualizerChannelMappingSupported = firmwareConfigurationVersion.CompareTo(new FirmwareConfigurationVersion(20, 1, 1, 105, 0)) > 0;
        }

        public ParameterIdentifier FOGShapingParameter => !_isPiccolo
            ? new ParameterIdentifier("FOGShaping")
            : new ParameterIdentifier("MemoryGlobal", "FogShaping");

        public ParameterIdentifier DirectionalityGainLimitParameter => !_isPiccolo
           ? new ParameterIdentifier("DirGainLimit")
           : new ParameterIdentifier("MemoryGlobal", "DirectionalityGainLimit");

        /// <summary>
        /// Unlike its neighbours, this identifier is the same on every platform and version.
        /// </summary>
        public ParameterIdentifier VoiceIndicatorOCLThreshold => new ParameterIdentifier("VOIOCLMaxThreshold");

        /// <summary>
        /// The new-compressor flag is checked first, so it overrides the platform: a Piccolo
        /// firmware with the new compressor gets SlowCompressorGainAtThresholdKneePoint1, not
        /// GainAtThresholdKneePoint1.
        /// </summary>
        public ParameterIdentifier GainAtThresholdKneepoint1Parameter => !_isNewCompressorExpander
            ? !_isPiccolo ? new ParameterIdentifier("GTK1", 0) : new ParameterIdentifier("Memory1", "GainAtThresholdKneePoint1")
            : new ParameterIdentifier("Memory1", "SlowCompressorGainAtThresholdKneePoint1");

        public ParameterIdentifier OclThresholdParameter => !_isPiccolo ? new ParameterIdentifier("OCLThreshold", 0)
            : new ParameterIdentifier("Memory1", "OclThreshold");

        /// <summary>
        /// On non-Piccolo platforms this yields an identifier built from an empty name.
        /// </summary>
        public ParameterIdentifier OutputReferredOclEnableParameter => !_isPiccolo ? new ParameterIdentifier(string.Empty)
            : new ParameterIdentifier("MemoryGlobal", "OutputReferredOclEnable");

        public ParameterIdentifier EqualizerSliderChannelGroupingParameter => _isEqualizerChannelMappingSupported ? new ParameterIdentifier("MemoryGlobal", "EqualizerSliderChannelGrouping") : new ParameterIdentifier(string.Empty);
    }
}
