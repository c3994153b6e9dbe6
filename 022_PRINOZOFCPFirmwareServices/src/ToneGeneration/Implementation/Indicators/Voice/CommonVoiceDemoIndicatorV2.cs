/*
 * Plays a voice indicator through the V2 demo path. It fills a DemoIndicatorVoiceParametersV2 with
 * the shared parameters plus this indicator's SpeechIndex and SpeechLevel. It then serializes that
 * object into a parameter map with _serializationMode, writes and commits the map, and finally
 * triggers Indicator.DemoIndicator. No context refresh takes place before playback. PhraseToPlay
 * reads and writes SpeechIndex and commits on every set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using static PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone.VoiceIndicatorConstants;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Voice
{
    public class CommonVoiceDemoIndicatorV2 : CommonDemoIndicatorV2, IVoiceIndicatorPhrasePresentation
    {
        #region Fields

        private readonly PhrasePresentationType? _presentationType;

        private readonly ParameterIdentifier _speechIndexParameterId;
        private readonly ParameterIdentifier _speechLevelParameterId;

        #endregion

        #region Constructor

        public CommonVoiceDemoIndicatorV2(string indicatorName, PhrasePresentationType? presentationType,
            ICategorizedLogger logger = null)
            : base(indicatorName, false, logger)
        {
            _presentationType = presentationType;
            // nameof yields the plain text "SpeechIndex"; the static using of
            // VoiceIndicatorConstants only lets the name resolve, so renaming that constant
            // renames the parameter.
            _speechIndexParameterId = CreateIndicatorParameterId(nameof(SpeechIndex));
            _speechLevelParameterId = CreateIndicatorParameterId(nameof(SpeechLevel));
        }

        #endregion

        public override async Task PlayAsync()
        {
            _logger.Info("Playing voice indicator: {0}", _indicatorName);

            var demoParameters = CreateDemoIndicatorParameters();
            var vDemoParameters = _serializationMode.ParameterSerializerFor<DemoIndicatorVoiceParametersV2>().GetParameterValues(demoParameters);

            // The serializer's result must be a Dictionary<ParameterIdentifier, object>, or this
            // cast throws InvalidCastException.
            ParameterAccess.WriteValues(new DigitalInstrumentValues((Dictionary<ParameterIdentifier, object>)vDemoParameters), MirroredParameterOption.MirrorToBothWhenAvailable, false);
            await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);

            // Playback is triggered only after the commit has been awaited, so the device already
            // holds the written values.
            _playIndicatorCommand.PlayIndicator(Indicator.DemoIndicator);
        }

        private DemoIndicatorVoiceParametersV2 CreateDemoIndicatorParameters()
        {
            var parameters = new DemoIndicatorVoiceParametersV2();

            SetSharedParameters(parameters);

            // Read here as an int, while PhraseToPlay reads the same parameter as a double.
            parameters.SpeechIndex = ParameterAccess.ReadValue<int>(_speechIndexParameterId);
            parameters.SpeechLevel = ParameterAccess.ReadValue<double>(_speechLevelParameterId);

            return parameters;
        }

        protected override IEnumerable<ParameterIdentifier> GetAdditionalAssociatedParameters()
        {
            return new[] { _speechIndexParameterId, _speechLevelParameterId };
        }

        #region IVoiceIndicatorPhrasePresentation

        public PhrasePresentationType? PresentationType
        {
            get { return this._presentationType; }
        }

        public double PhraseToPlay
        {
            get { return ParameterAccess.ReadValue<double>(_speechIndexParameterId); }
            set
            {
                var parametersTosend = new DigitalInstrumentValues { [_speechIndexParameterId] = value };
                ParameterAccess.WriteValues(parametersTosend, MirroredParameterOption.MirrorToBothWhenAvailable);
                ParameterAccess.CommitWrites();
            }
        }

        #endregion
    }
}
