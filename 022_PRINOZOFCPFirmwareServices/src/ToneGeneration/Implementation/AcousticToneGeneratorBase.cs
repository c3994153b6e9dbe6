/*
 * Shared base for acoustic tone generators that holds the logger and a level translator and leaves
 * every start, play, repeat and stop operation to subclasses. Callers give levels in acoustic
 * terms, and subclasses call ConvertAcousticToDigital to get the digital level their device
 * commands take.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.AcousticTranslations.Implementation;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public abstract class AcousticToneGeneratorBase : IAcousticToneGenerator, ICanStopTone
    {
        [Common.ComponentFramework.SubMembersNeedDependencies]
        private readonly ToneLevelTranslator _acousticToDigitalTranslator;

        protected AcousticToneGeneratorBase(ICategorizedLogger logger)
        {
            Logger = logger.ThrowIfNull(nameof(logger));
            _acousticToDigitalTranslator = new ToneLevelTranslator(
                new ParameterIdentifier("Fake", "Fake"));
        }

        protected ICategorizedLogger Logger { get; }

        public abstract Task StartToneAsync(int frequency, double acousticLevel);

        public abstract Task PlayToneAsync(int frequency, double acousticLevel, TimeSpan duration);

        public abstract Task<bool> PlayToneAndWaitTillCompleteAsync(int frequency, double acousticLevel);

        public abstract Task StartRepeatingToneAsync(int frequency, double acousticLevel, TimeSpan toneDuration, TimeSpan silenceDuration);

        public abstract Task StartRepeatingToneAsync(int frequency, double acousticLevel, TimeSpan toneDuration, TimeSpan silenceDuration, int repeatCount);

        public abstract Task StopToneAsync();

        /// <summary>
        /// Wraps the frequency and acoustic level in a Tone, runs it through the translator and
        /// returns only the Level of the translated tone, so the frequency reaches the translator
        /// along with the level.
        /// </summary>
        protected double ConvertAcousticToDigital(int frequency, double acousticLevel)
        {
            return _acousticToDigitalTranslator.ConvertAcousticToDigital(new Tone(frequency, acousticLevel)).Level;
        }
    }
}
