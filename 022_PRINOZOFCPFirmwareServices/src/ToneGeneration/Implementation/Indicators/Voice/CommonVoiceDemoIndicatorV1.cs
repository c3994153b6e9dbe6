/*
 * Supplies the V1 demo parameter set for a voice indicator. It combines a speech index and level
 * with fixed cue index and level parameters and an optional cue-enable flag. The constructor gives
 * the base class all five identifiers; the cue-enable identifier may be null. Speech level, cue
 * level and cue enable are read once and cached in nullable fields, while the speech and cue
 * indexes are read fresh on each build. PhraseToPlay reads and writes the speech index as an int.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Voice
{
    public class CommonVoiceDemoIndicatorV1 : CommonDemoIndicatorV1, IVoiceIndicatorPhrasePresentation
    {
        #region Fields

        private readonly PhrasePresentationType? _presentationType;

        /// <summary>
        /// Static and built from a single name, so every instance uses the same cue index and cue
        /// level parameters.
        /// </summary>
        private static readonly ParameterIdentifier CueIndexParameterId = "CueIndicatorSpeechIndex";

        private static readonly ParameterIdentifier CueLevelParameterId = "CueIndicatorSpeechLevel";

        private readonly ParameterIdentifier _speechIndexParameterId;
        private readonly ParameterIdentifier _speechLevelParameterId;
        /// <summary>
        /// Null when the indicator has no cue toggle; IsCueEnabled then gives false without reading
        /// anything.
        /// </summary>
        private readonly ParameterIdentifier? _isCueEnabledParameterId;
        /// <summary>
        /// Caches stay null until first read and then never refresh, so later parameter changes are
        /// not seen by this instance.
        /// </summary>
        private double? _speechLevel;
        private bool? _isCueEnabled;
        private double? _cueLevel;

        private double SpeechLevel
        {
            get
            {
                // ?? means the parameter is read only on the first access.
                _speechLevel = _speechLevel ?? ParameterAccess.ReadValue<double>(_speechLevelParameterId);
                return _speechLevel.Value;
            }
        }

        private bool IsCueEnabled
        {
            get
            {
                // && binds tighter than ??, so this is _isCueEnabled ?? (id != null && read); a
                // null id yields false without a read, and that false is cached.
                _isCueEnabled = _isCueEnabled ?? _isCueEnabledParameterId != null && ParameterAccess.ReadValue<bool>(_isCueEnabledParameterId.Value);
                return _isCueEnabled.Value;
            }
        }

        private double CueLevel
        {
            get
            {
                _cueLevel = _cueLevel ?? ParameterAccess.ReadValue<double>(CueLevelParameterId);
                return _cueLevel.Value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonVoiceDemoIndicatorV1"/> class.
        /// </summary>
        /// <param name="indicator">The indicator.</param>
        /// <param name="logger">The logger.</param>
        public CommonVoiceDemoIndicatorV1(Indicator indicator, PhrasePresentationType presentationType,
            ParameterIdentifier speechIndexParameterId,
            ParameterIdentifier speechLevelParameterId, ParameterIdentifier? isCueEnabledParameterId, ICategorizedLogger logger = null)
            : base(indicator, new ParameterIdentifier?[] {
                speechIndexParameterId,
                speechLevelParameterId,
                isCueEnabledParameterId,
                CueIndexParameterId,
                CueLevelParameterId},
                logger)
        {
            // The parameter is not nullable, so PresentationType is never null for this class even
            // though the field allows it.
            _presentationType = presentationType;
            _speechIndexParameterId = speechIndexParameterId;
            _speechLevelParameterId = speechLevelParameterId;
            _isCueEnabledParameterId = isCueEnabledParameterId;

        }

        #endregion

        #region Overrides

        protected override DemoIndicatorParametersV1 CreateDemoIndicatorParameters()
        {
            // The lambda maps a frequency to a DSP channel index. The int reads are cast to byte,
            // which in an unchecked context keeps only the low 8 bits; for example 300 becomes 44.
            return new DemoIndicatorParametersV1(freq => DspChannelMap.DspChannelSet.ChannelIndexForFrequency(freq))
            {
                SpeechIndex = (byte)ParameterAccess.ReadValue<int>(_speechIndexParameterId),
                SpeechLevelThreshold = SpeechLevel,
                CueSpeechIndex = (byte)ParameterAccess.ReadValue<int>(CueIndexParameterId),
                CueLevelThreshold = CueLevel,
                IsCueEnabled = IsCueEnabled,
            };
        }

        #endregion

        #region IVoiceIndicatorPhrasePresentation

        public PhrasePresentationType? PresentationType
        {
            get { return this._presentationType; }
        }

        public double PhraseToPlay
        {
            // The int read widens to double.
            get { return ParameterAccess.ReadValue<int>(_speechIndexParameterId); }
            set
            {
                // The setter truncates toward zero, so 2.7 is stored as 2.
                var parametersTosend = new DigitalInstrumentValues{[_speechIndexParameterId]=(int)value};
                ParameterAccess.WriteValues(parametersTosend, MirroredParameterOption.MirrorToBothWhenAvailable);
                ParameterAccess.CommitWrites();
            }
        }

        #endregion
    }
}
