/*
 * Keeps voice-indicator phrase settings on a device in step with the caller, reading and writing
 * them through a digital parameter access and getting parameter identifiers from a provider given
 * at construction. Both SetPhraseAsync and SetPhrasesAsync turn their input into an
 * index-to-phrase dictionary and pass it to the abstract WritePhrasesAsync, so derived classes
 * decide how phrases reach the device. Language selection and the read methods skip that path and
 * call the parameter access directly. Every method that uses ParameterAccess needs the injected
 * field to be set first.
 */
namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Parameters.Interfaces;

    public abstract class IndicatorPhraseParameterProviderBase : IIndicatorPhraseParameterProvider
    {
        /// <summary>
        /// This field is never assigned in this class. It carries NeedsDependency, so it stays null
        /// until something outside sets it, and every read or write below goes through it.
        /// </summary>
        [NeedsDependency]
        private IDigitalParameterAccess _parameterAccess;

        /// <summary>
        /// The limit depends only on PhraseGeneration, which is fixed in the constructor, so it
        /// never changes for an instance. SHRILL_85ms_19200Hz gives 1280 and any other generation
        /// gives 6250.
        /// </summary>
        protected int MaxBlockSizeOfMemoryPhrase => this.PhraseGeneration == VoicePhraseGeneration.SHRILL_85ms_19200Hz ? 1280 : 6250;

        protected IIndicatorPhraseParameterIdentifierProvider IndicatorPhraseParameterIdentifierProvider { get; }

        protected IDigitalParameterAccess ParameterAccess => this._parameterAccess;

        protected IndicatorPhraseParameterProviderBase(IIndicatorPhraseParameterIdentifierProvider indicatorPhraseParameterIdentifierProvider, VoicePhraseGeneration phraseGeneration)
        {
            this.IndicatorPhraseParameterIdentifierProvider = indicatorPhraseParameterIdentifierProvider.ThrowIfNull<IIndicatorPhraseParameterIdentifierProvider>(nameof (indicatorPhraseParameterIdentifierProvider));
            // The generation is checked through EnumExtensions before it is stored, because
            // MaxBlockSizeOfMemoryPhrase branches on it.
            this.PhraseGeneration = EnumExtensions.ThrowIfValueIsUndefined(phraseGeneration, nameof (phraseGeneration));
        }

        public VoicePhraseGeneration PhraseGeneration { get; }

        /// <summary>
        /// Derived classes compare the device's phrases with the expected ones and return IsValid
        /// along with the indexes that did not match. The parameters come in the same order as
        /// those of SetPhrasesAsync.
        /// </summary>
        public abstract Task<(bool IsValid, IEnumerable<int> InvalidIndexes)> ValidatePhrasesAsync(
          IReadOnlyDictionary<int, IVoicePhrase> expectedPresetPhrases,
          IVoicePhrase expectedLowBatteryPhrase,
          IVoicePhrase expectedEmergencyManagementAlertSentPhrase,
          IVoicePhrase expectedEmergencyManagementAlertDeliveredPhrase,
          IVoicePhrase expectedEmergencyManagementAlertCanceledPhrase,
          IVoicePhrase emergencyManagementAlertFailurePhrase,
          IVoicePhrase volumeControlDefaultVolumePhrase,
          IVoicePhrase volumeControlMaximumVolumePhrase,
          IVoicePhrase volumeControlMinimumVolumePhrase,
          IVoicePhrase volumeControlLouderPhrase,
          IVoicePhrase volumeControlSofterPhrase,
          IVoicePhrase phoneLeftBehindPhrase);

        /// <summary>
        /// Receives phrases keyed by slot index. commitWrites is passed through from
        /// SetPhraseAsync, while SetPhrasesAsync always uses the default of true.
        /// </summary>
        protected abstract Task WritePhrasesAsync(
          Dictionary<int, IVoicePhrase> indexToPhrase,
          bool commitWrites = true);

        /// <summary>
        /// Wraps one phrase in a one-entry dictionary. The index is not range-checked here, so any
        /// slot, including 4 through 14, can be overwritten.
        /// </summary>
        public async Task SetPhraseAsync(IVoicePhrase phrase, int index, bool commitWrites = true) => await this.WritePhrasesAsync(new Dictionary<int, IVoicePhrase>()
    {
      {
        index,
        phrase
      }
    }, commitWrites).ConfigureAwait(false);

        /// <summary>
        /// Use #SetPhrase instead.
        /// This is only for compatibility with the 2122 and VR1 which have hard-coded locations for
        /// the other system phrase types.
        /// </summary>
        public async Task SetPhrasesAsync(
          IReadOnlyDictionary<int, IVoicePhrase> presetPhrases,
          IVoicePhrase lowBatteryPhrase,
          IVoicePhrase emergencyManagementAlertSentPhrase = null,
          IVoicePhrase emergencyManagementAlertDeliveredPhrase = null,
          IVoicePhrase emergencyManagementAlertCanceledPhrase = null,
          IVoicePhrase emergencyManagementAlertFailurePhrase = null,
          IVoicePhrase volumeControlDefaultVolumePhrase = null,
          IVoicePhrase volumeControlMaximumVolumePhrase = null,
          IVoicePhrase volumeControlMinimumVolumePhrase = null,
          IVoicePhrase volumeControlLouderPhrase = null,
          IVoicePhrase volumeControlSofterPhrase = null,
          IVoicePhrase phoneLeftBehindPhrase = null)
        {
            // Throws before anything is written if a preset key reaches 4, so a failed call leaves
            // the device unchanged.
            Dictionary<int, IVoicePhrase> indexToPhrase = IndicatorPhraseParameterProviderBase.CreatePhrasesDictionary(presetPhrases, lowBatteryPhrase, emergencyManagementAlertSentPhrase, emergencyManagementAlertDeliveredPhrase, emergencyManagementAlertCanceledPhrase, emergencyManagementAlertFailurePhrase, volumeControlDefaultVolumePhrase, volumeControlMaximumVolumePhrase, volumeControlMinimumVolumePhrase, volumeControlLouderPhrase, volumeControlSofterPhrase, phoneLeftBehindPhrase);

            // The write relies on the default commitWrites, so this path always commits.
            await this.WritePhrasesAsync(indexToPhrase).ConfigureAwait(false);
        }

        public async Task SetNewVoiceLanguageAsync(int voiceLanguageIdentifier)
        {
            ParameterIdentifier speechSetParameterIdentifier = this.IndicatorPhraseParameterIdentifierProvider.SpeechSetParameterIdentifier;
            DigitalInstrumentValues instrumentValues = new DigitalInstrumentValues();
            instrumentValues.Add(speechSetParameterIdentifier, voiceLanguageIdentifier);
            // The language identifier is written to both mirrored copies and committed straight
            // away. Unlike the phrase writers, this method has no option to defer the commit.
            this.ParameterAccess.WriteValues(instrumentValues, MirroredParameterOption.WriteToBoth, true);
            await this.ParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }

        public async Task<int> GetCurrentVoiceSetIdAsync()
        {
            ParameterIdentifier speechSetParameterIdentifier = this.IndicatorPhraseParameterIdentifierProvider.SpeechSetParameterIdentifier;
            return await this.ParameterAccess.ReadValueAsync<int>(speechSetParameterIdentifier, true, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the phrase identifiers as one list, read from the single indicator-id parameter.
        /// </summary>
        public async Task<List<int>> GetCurrentPhraseIdsAsync() => await this.ParameterAccess.ReadValueAsync<List<int>>(this.IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier, true, true).ConfigureAwait(false);

        /// <summary>
        /// Each preset index maps to its own environment parameter through the identifier provider.
        /// The value comes back untyped as object.
        /// </summary>
        public async Task<object> GetCurrentPresetEnvironmentAsync(int presetIndex) => await this.ParameterAccess.ReadValueAsync<object>(this.IndicatorPhraseParameterIdentifierProvider.GetMemoryEnvironmentParameterIdentifier(presetIndex), true, true).ConfigureAwait(false);

        protected static Dictionary<int, IVoicePhrase> CreatePhrasesDictionary(
      IReadOnlyDictionary<int, IVoicePhrase> presetPhrases,
      IVoicePhrase lowBatteryPhrase,
      IVoicePhrase emergencyManagementAlertSentPhrase,
      IVoicePhrase emergencyManagementAlertDeliveredPhrase,
      IVoicePhrase emergencyManagementAlertCanceledPhrase,
      IVoicePhrase emergencyManagementAlertFailurePhrase,
      IVoicePhrase volumeControlDefaultVolumePhrase,
      IVoicePhrase volumeControlMaximumVolumePhrase,
      IVoicePhrase volumeControlMinimumVolumePhrase,
      IVoicePhrase volumeControlLouderPhrase,
      IVoicePhrase volumeControlSofterPhrase,
      IVoicePhrase phoneLeftBehindPhrase)
      {
            // The Any check guards Max, which would throw on an empty dictionary. An empty preset
            // map simply skips the check. For example, keys {0, 3} pass, but keys {0, 4} give a
            // Max of 4 and throw, because slot 4 is reserved for low battery. Negative keys are
            // not rejected.
            if (presetPhrases.Any<KeyValuePair<int, IVoicePhrase>>() && presetPhrases.Keys.Max() >= 4)
                throw new InvalidOperationException(FormattableStringFactory.Create("This method assumes the low battery phrase is stored at index {0}, and there were {1} preset phrases provided.", 4, presetPhrases.Keys.Max()).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Dictionary<int, IVoicePhrase> phrases = new Dictionary<int, IVoicePhrase>();
            // The presets are copied into a new dictionary, so the caller's read-only map is never
            // changed.
            foreach (KeyValuePair<int, IVoicePhrase> presetPhrase in (IEnumerable<KeyValuePair<int, IVoicePhrase>>)presetPhrases)
                phrases[presetPhrase.Key] = presetPhrase.Value;
            // Low battery is always placed at slot 4, even when it is null, whereas the later
            // phrases are added only when they are non-null.
            phrases[4] = lowBatteryPhrase;
            // The fixed slots are: sent 5, delivered 6, canceled 7, default volume 8, louder 9,
            // softer 10, maximum 11, minimum 12, failure 13 and phone left behind 14. The
            // assignments are not in index order, but only the keys matter, and no two of these
            // slots overlap.
            if (emergencyManagementAlertSentPhrase != null)
                phrases[5] = emergencyManagementAlertSentPhrase;
            if (emergencyManagementAlertDeliveredPhrase != null)
                phrases[6] = emergencyManagementAlertDeliveredPhrase;
            if (emergencyManagementAlertCanceledPhrase != null)
                phrases[7] = emergencyManagementAlertCanceledPhrase;
            if (emergencyManagementAlertFailurePhrase != null)
                phrases[13] = emergencyManagementAlertFailurePhrase;
            if (volumeControlDefaultVolumePhrase != null)
                phrases[8] = volumeControlDefaultVolumePhrase;
            if (volumeControlMaximumVolumePhrase != null)
                phrases[11] = volumeControlMaximumVolumePhrase;
            if (volumeControlMinimumVolumePhrase != null)
                phrases[12] = volumeControlMinimumVolumePhrase;
            if (volumeControlLouderPhrase != null)
                phrases[9] = volumeControlLouderPhrase;
            if (volumeControlSofterPhrase != null)
                phrases[10] = volumeControlSofterPhrase;
            if (phoneLeftBehindPhrase != null)
                phrases[14] = phoneLeftBehindPhrase;
            return phrases;
        }
    }
}
