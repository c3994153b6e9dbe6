/*
 * Turns a requested frequency and acoustic level into firmware sine generator settings, and
 * switches the generator on or off. PlayTone reads the current tone parameter and overwrites its
 * frequency and level. A V1 parameter object then derives the values the serializer emits, and
 * those values are written and committed before the active flag is set. StopTone only clears the
 * flag. The fields marked NeedsDependency are not assigned by the constructor, which takes only
 * the logger.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.Acoustics.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    /// <summary>
    /// This component abstracts tone generation on top of FCP firmware using V1 sine generation parameters.
    /// </summary>
    public class SimpleToneGeneratorForV1Parameters : ISimpleToneGenerator
    {
        [NeedsDependency]
        private readonly ISineGeneratorActiveStatusToggle _generator;

        [NeedsDependency]
        private readonly IAcousticParameterAccess _parameterAccess;

        [NeedsDependency]
        private readonly ParameterSerializerFactory _serializationMode;

        private IParameterSerializer<SineGenerationParametersV1> _cachedSerializer;

        /// <summary>
        /// The serializer is fetched from the factory on first access and stored, so later calls
        /// reuse it. The factory must therefore be set before the first PlayTone.
        /// </summary>
        private IParameterSerializer<SineGenerationParametersV1> Serializer =>
            _cachedSerializer = _cachedSerializer ?? _serializationMode.ParameterSerializerFor<SineGenerationParametersV1>();

        private readonly ParameterIdentifier _sampleFrequency = new ParameterIdentifier("SampleFrequency");

        public SimpleToneGeneratorForV1Parameters(ICategorizedLogger logger)
        {
            _logger = logger;
        }

        public void PlayTone(ushort frequency, double acousticLevel)
        {
            _logger.Info("Playing tone at {0}Hz, {1}dB", frequency, acousticLevel);
            // The tone is read first so that everything in it except frequency and level is kept
            // in the value written back.
            var tone = _parameterAccess.ReadValue<AcousticValuePair<Tone>>(new ParameterIdentifier("SineGeneratorTone"));
            tone.AcousticValue.Frequency = frequency;
            tone.AcousticValue.Level = acousticLevel;

            // The sample frequency is passed as a callback, so it is read from the parameters
            // while the V1 object derives its values during serialization. The writes go to both
            // mirrored sides when available.
            _parameterAccess.WriteValues(new ModeledInstrumentValues(Serializer.GetParameterValues(new SineGenerationParametersV1(() => (int)_parameterAccess.ReadValue<uint>(_sampleFrequency)) { Tone = tone })), MirroredParameterOption.MirrorToBothWhenAvailable, true);
            _parameterAccess.CommitWrites(true);
            // The generator is activated only after the commit, so it starts with the new settings
            // rather than the previous ones.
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
