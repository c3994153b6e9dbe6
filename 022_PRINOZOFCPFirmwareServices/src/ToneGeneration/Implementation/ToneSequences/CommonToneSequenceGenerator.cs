/*
 * Builds tone sequence specifications that are tied to the firmware's start and stop commands, and
 * plays or stops them. The generator either hands out an empty CommonToneSequenceSpecification or
 * fills one from an existing ToneSequenceSpecification. Every spec shares the generator's command
 * objects, parameter access, limit provider, logger and formatter. Playing a spec turns it into
 * bytes with the formatter function and sends those bytes, with the repeat flag, through the start
 * command. Stopping calls the stop command directly.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Tones;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.Acoustics.Parameters;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.ToneSequences
{
    public class CommonToneSequenceGenerator : IToneSequenceGenerator
    {
        [NeedsDependency] private readonly IStartToneSequenceCommand _start;
        [NeedsDependency] private readonly IStopToneSequenceCommand _stop;
        [NeedsDependency] private readonly IAcousticParameterAccess _parameterAccess;

        /// <summary>
        /// Turns a whole specification into the raw byte structure for the start command; an
        /// encoding class such as ToneSequenceEncodingV1 can be passed here through its implicit
        /// conversion.
        /// </summary>
        private readonly Func<ToneSequenceSpecification, byte[]> _formatterFunc;
        private readonly ICategorizedLogger _logger;
        private readonly IToneSequenceLimitProvider _toneSequenceLimitProvider;

        public CommonToneSequenceGenerator(Func<ToneSequenceSpecification, byte[]> toneDataFormatterFunc,IToneSequenceLimitProvider toneSequenceLimitProvider,ICategorizedLogger logger)
        {
            _formatterFunc = toneDataFormatterFunc;
            _logger = logger;
            _toneSequenceLimitProvider = toneSequenceLimitProvider;
        }

        public BoundToneSequenceSpecification SpecifyToneSequence()
        {
            // Each call returns a new, independent specification that shares only the dependencies
            // held by this generator.
            return new CommonToneSequenceSpecification(_formatterFunc, _start, _stop, _parameterAccess, _toneSequenceLimitProvider, _logger);
        }

        public BoundToneSequenceSpecification BindToneSequence(ToneSequenceSpecification spec)
        {
            var seq = SpecifyToneSequence();

            seq.InterStimulusIntervalInMS = spec.InterStimulusIntervalInMS;
            seq.MinSequenceCount = spec.MinSequenceCount;
            seq.RampDurationInMS = spec.RampDurationInMS;
            seq.Repeats = spec.Repeats;
            seq.ToneDurationInMS = spec.ToneDurationInMS;
            
            // Only the acoustic frequency and level of each source tone are copied; the Tones
            // getter of the new spec rebuilds the full pairs from the device parameter.
            foreach (var tone in spec.Tones)
                seq.AddTone(tone.AcousticValue.Frequency,tone.AcousticValue.Level);

            return seq;
        }
    }

    public class CommonToneSequenceSpecification : BoundToneSequenceSpecification
    {
        private readonly IStartToneSequenceCommand _start;
        private readonly IStopToneSequenceCommand _stop;

        private readonly IAcousticParameterAccess _parameterAccess;
        private readonly Func<ToneSequenceSpecification, byte[]> _toneDataFormatterFunc;
        private readonly ICategorizedLogger _logger;

        public override IEnumerable<IAcousticValuePair<Tone>> Tones
        {
            get
            {
                // Because of yield, the parameter is read when enumeration starts and again on
                // every enumeration, so an encoder that counts Tones and then loops over them
                // triggers several reads.
                var avp = _parameterAccess.ReadValue<AcousticValuePair<Tone>>(new ParameterIdentifier("SineGeneratorTone"), true, true);

                foreach (var tone in RawTones)
                {
                    // Each raw tone gets its own clone, so setting AcousticValue leaves the
                    // template and the pairs already returned unchanged.
                    var clone = avp.Clone();
                    clone.AcousticValue = tone;
                    yield return clone;
                }
            }
        }

        public CommonToneSequenceSpecification(Func<ToneSequenceSpecification, byte[]> toneDataFormatterFunc, IStartToneSequenceCommand startCommand, IStopToneSequenceCommand stopCommand, IAcousticParameterAccess acousticParameterAccess, IToneSequenceLimitProvider toneSequenceLimitProvider, ICategorizedLogger logger): base(toneSequenceLimitProvider)
            {
            _toneDataFormatterFunc = toneDataFormatterFunc;
            _logger = logger;
            _start = startCommand;
            _stop = stopCommand;
            _parameterAccess = acousticParameterAccess;
        }
        
        public override void PlayToneSequence()
        {
            _logger.Info("Playing tone sequence.");
            _logger.Debug("Repeats: {0}",Repeats);
            _logger.Debug("Tone Interval: {0}",InterStimulusIntervalInMS);
            _logger.Debug("Tone Duration: {0}",ToneDurationInMS);
            _logger.Debug("Min Sequence Count: {0}",MinSequenceCount);
            _logger.Debug("Tones:");

            foreach (var tone in Tones)
                _logger.Debug($"{tone}");

            // The formatter receives this spec, so it enumerates the same Tones that were logged
            // above and reads the parameter again.
            _start.StartToneViaRawStructure(_toneDataFormatterFunc(this), Repeats);
        }

        public override void StopToneSequence()
        {
            _logger.Info("Stopping Tone Sequence.");
            
            _stop.StopTone();
        }
    }
}
