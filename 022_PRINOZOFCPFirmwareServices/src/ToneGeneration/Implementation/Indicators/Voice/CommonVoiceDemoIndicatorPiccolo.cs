/*
 * Plays a voice indicator through the shared "IndicatorDemo" context on the Piccolo path and
 * exposes phrase selection through IVoiceIndicatorPhrasePresentation. PlayAsync copies this
 * context's SpeechIndex and SpeechLevel into the demo context, commits them and refreshes all
 * contexts. It then plays the demo once. Next it reads RepeatCount from the shared demo values; if
 * the count is positive it turns PreCueEnable off and plays again with that count. PhraseToPlay
 * reads and writes SpeechIndex in this indicator's own context and commits on every set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Voice
{
    public class CommonVoiceDemoIndicatorPiccolo : CommonDemoIndicatorPiccolo, IVoiceIndicatorPhrasePresentation
    {
        #region Fields

        /// <summary>
        /// May be null when the caller gives no presentation type; PresentationType returns it
        /// unchanged.
        /// </summary>
        private readonly PhrasePresentationType? _presentationType;
        private readonly ILpiRefreshContextsV1Command _refreshContextCommand;

        /// <summary>
        /// Both identifiers are built from the indicator context passed to the constructor, so they
        /// are fixed for the instance's lifetime.
        /// </summary>
        private readonly ParameterIdentifier _speechIndexParameterId;
        private readonly ParameterIdentifier _speechLevelParameterId;

        #endregion

        #region Constructor

        public CommonVoiceDemoIndicatorPiccolo(string indicatorContext, PhrasePresentationType? presentationType,
            TimeSpan maxTimeToWaitWhilePlaying, IAudStartIndicatorV1Command audioStartIndicatorCommand,
            IUserInterfaceStatusChangedEventManager userInterfaceStatusChangedEventManager,
            ILpiRefreshContextsV1Command refreshContextCommand,
            ICategorizedLogger logger = null)
            : base(indicatorContext, false, maxTimeToWaitWhilePlaying, audioStartIndicatorCommand, userInterfaceStatusChangedEventManager, logger)
        {
            _presentationType = presentationType;
            _refreshContextCommand = refreshContextCommand;

            _speechIndexParameterId = new ParameterIdentifier(indicatorContext, "SpeechIndex");
            _speechLevelParameterId = new ParameterIdentifier(indicatorContext, "SpeechLevel");
        }

        #endregion
        
        #region IVoiceIndicatorPhrasePresentation

        public PhrasePresentationType? PresentationType
        {
            get { return this._presentationType; }
        }

        public double PhraseToPlay
        {
            // Reads SpeechIndex as a double from this indicator's context, not from the demo
            // context.
            get { return ParameterAccess.ReadValue<double>(_speechIndexParameterId); }
            set
            {
                var parametersTosend = new DigitalInstrumentValues { [_speechIndexParameterId] = value };
                ParameterAccess.WriteValues(parametersTosend, MirroredParameterOption.MirrorToBothWhenAvailable);
                // Uses the blocking CommitWrites, because a property setter can't await; the value
                // is committed before the setter returns.
                ParameterAccess.CommitWrites();
            }
        }

        #endregion

        protected override IEnumerable<ParameterIdentifier> GetAdditionalAssociatedParameters()
        {
            return new[] { _speechIndexParameterId, _speechLevelParameterId };
        }

        public override async Task PlayAsync()
        {
            _logger.Info("Playing voice indicator: {0}", _indicatorContext);
            var indicatorDigitalParameters =
                await GetIndicatorDigitalInstrumentValuesAsync().ConfigureAwait(false);

            var demoIndicator = GetSharedDemoIndicatorDigitalValues(indicatorDigitalParameters);

            // Uses the literal "IndicatorDemo" context; the copied speech index and level are what
            // the demo plays.
            demoIndicator[new ParameterIdentifier("IndicatorDemo", "SpeechIndex")] =
                indicatorDigitalParameters[_speechIndexParameterId];
            demoIndicator[new ParameterIdentifier("IndicatorDemo", "SpeechLevel")] =
                indicatorDigitalParameters[_speechLevelParameterId];


            ParameterAccess.WriteValues(demoIndicator, MirroredParameterOption.MirrorToBothWhenAvailable);

            await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);

            await _refreshContextCommand.RefreshAllContextsAsync().ConfigureAwait(false);


            // The first play uses a count of 1, before any repeat handling.
            await PlayDemoIndicatorAsync(1).ConfigureAwait(false);
            // RepeatCount is taken from the shared demo values built above, not from this
            // indicator's own context.
            var repeatCount = (int)demoIndicator[new ParameterIdentifier("IndicatorDemo", "RepeatCount")];
            // Any context whose name contains "IndicatorEmAlert" is forced to 1; for example
            // RepeatCount 0 becomes 1, so such alerts always get the second play.
            if (_indicatorContext.Contains("IndicatorEmAlert")) repeatCount = 1;
            // A zero or negative count skips the repeat. For example, with RepeatCount 2 the demo
            // is played with 1, then with 2.
            if (repeatCount > 0)
            {
                // PreCueEnable is set to false and committed before the repeat play, so the repeat
                // runs with that flag off.
                var values = new DigitalInstrumentValues
                {
                    [new ParameterIdentifier("IndicatorDemo", "PreCueEnable")] = false,
                };
                ParameterAccess.WriteValues(values, MirroredParameterOption.MirrorToBothWhenAvailable);
                await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);

                await PlayDemoIndicatorAsync(repeatCount).ConfigureAwait(false);
            }




        }
    }
}
