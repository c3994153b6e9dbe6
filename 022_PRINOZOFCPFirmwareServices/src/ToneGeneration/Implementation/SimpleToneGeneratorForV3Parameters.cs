/*
 * Turns a requested frequency and acoustic level into firmware sine generator settings using the
 * V3 parameter layout, and switches the generator on or off. PlayTone reads the stored tone and
 * overwrites its frequency and level. It places the tone in a V3 parameter object with fixed
 * enable and indicator flags, serializes that object into parameter values, writes and commits
 * them, and only then activates the generator. StopTone only clears the active flag. The
 * serializer is created on first use and then reused.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.Acoustics.Parameters;
using PRINOZO.FCP.FirmwareServices.DspChannels;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    /// <summary>
    /// This component abstracts tone generation on top of FCP firmware using V3 sine generation parameters.
    /// </summary>
    public class SimpleToneGeneratorForV3Parameters : ISimpleToneGenerator
    {
        [NeedsDependency]
        private readonly ISineGeneratorActiveStatusToggle _generator;

        [NeedsDependency]
        private readonly IAcousticParameterAccess _parameterAccess;

        [NeedsDependency]
        private readonly IDspChannelDefinition _dspChannelMap;

        [NeedsDependency]
        private readonly ParameterSerializerFactory _serializationMode;

        private IParameterSerializer<SineGenerationParametersV3> _cachedSerializer;


        /// <summary>
        /// The serializer is fetched from the factory the first time it is needed and kept, so the
        /// factory must be available before the first PlayTone call.
        /// </summary>
        private IParameterSerializer<SineGenerationParametersV3> Serializer =>
            _cachedSerializer = _cachedSerializer ?? _serializationMode.ParameterSerializerFor<SineGenerationParametersV3>();


        public SimpleToneGeneratorForV3Parameters(ICategorizedLogger logger)
        {
            _logger = logger;
        }

        public void PlayTone(ushort frequency, double acousticLevel)
        {
            _logger.Info("Playing tone at {0}Hz, {1}dB", frequency, acousticLevel);
            // The stored tone is read first, so that its other parts are preserved and only
            // frequency and level change.
            var tone = _parameterAccess.ReadValue<AcousticValuePair<Tone>>(new ParameterIdentifier("SineGeneratorTone"));
            tone.AcousticValue.Frequency = frequency;
            tone.AcousticValue.Level = acousticLevel;

            // The DSP channel map is reached through a callback, so the channel is resolved from
            // the tone frequency while the serializer reads ChannelIndex. The tone index and pulse
            // count are 0, the unique indicator is off, and the generator and both indicators are
            // on.
            _parameterAccess.WriteValues(new ModeledInstrumentValues(Serializer.GetParameterValues(new SineGenerationParametersV3((uint freq) => { return _dspChannelMap.DspChannelSet.ChannelIndexForFrequency(freq); } ) {
                Tone = tone,
                UseUniqueToneIndicator=false,
                SineGeneratorEnable=true,
                ToneIndex=0,
                PulseCount=0,
                IndicatorEnable=true,
                ToneIndicatorEnable=true
            })), MirroredParameterOption.MirrorToBothWhenAvailable, true);
            // Commit happens before activation, so the tone plays with the values just written.
            _parameterAccess.CommitWrites(true);
            _generator.IsSineGeneratorActive = true;
        }

        public void StopTone()
        {
            _logger.Info("Stopping tone.");
            _generator.IsSineGeneratorActive = false;
        }

        private readonly ICategorizedLogger _logger;
    }
}
