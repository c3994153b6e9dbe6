/*
 * Works on phrases at the parameter level. It validates expected phrases against the device,
 * writes one phrase or a full set, switches the voice language, and reads the current voice set,
 * phrase IDs and preset environment.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public interface IIndicatorPhraseParameterProvider
    {
        VoicePhraseGeneration PhraseGeneration { get; }
        /// <summary>
        /// Takes the expected preset phrases keyed by int plus each fixed phrase, and returns a
        /// tuple of IsValid and the indexes found invalid.
        /// </summary>
        Task<(bool IsValid, IEnumerable<int> InvalidIndexes)> ValidatePhrasesAsync( IReadOnlyDictionary<int, IVoicePhrase> expectedPresetPhrases, IVoicePhrase expectedLowBatteryPhrase, IVoicePhrase expectedEmergencyManagementAlertSentPhrase, IVoicePhrase expectedEmergencyManagementAlertDeliveredPhrase, IVoicePhrase expectedEmergencyManagementAlertCanceledPhrase, IVoicePhrase emergencyManagementAlertFailurePhrase, IVoicePhrase volumeControlDefaultVolumePhrase, IVoicePhrase volumeControlMaximumVolumePhrase, IVoicePhrase volumeControlMinimumVolumePhrase, IVoicePhrase volumeControlLouderPhrase, IVoicePhrase volumeControlSofterPhrase, IVoicePhrase phoneLeftBehindPhrase);
        Task SetPhraseAsync(IVoicePhrase phrase, int index, bool commitWrites = true);
        /// <summary>
        /// Only the preset phrases and the low battery phrase are required here, and every other
        /// phrase defaults to null; ValidatePhrasesAsync requires all of them.
        /// </summary>
        Task SetPhrasesAsync( IReadOnlyDictionary<int, IVoicePhrase> presetPhrases, IVoicePhrase lowBatteryPhrase, IVoicePhrase emergencyManagementAlertSentPhrase = null, IVoicePhrase emergencyManagementAlertDeliveredPhrase = null, IVoicePhrase emergencyManagementAlertCanceledPhrase = null, IVoicePhrase emergencyManagementAlertFailurePhrase = null, IVoicePhrase volumeControlDefaultVolumePhrase = null, IVoicePhrase volumeControlMaximumVolumePhrase = null, IVoicePhrase volumeControlMinimumVolumePhrase = null, IVoicePhrase volumeControlLouderPhrase = null, IVoicePhrase volumeControlSofterPhrase = null, IVoicePhrase phoneLeftBehindPhrase = null);
        /// <summary>
        /// Takes the voice language as an int identifier, whereas IVoiceLanguageService works with
        /// IVoiceSet objects.
        /// </summary>
        Task SetNewVoiceLanguageAsync(int voiceLanguageIdentifier);
        Task<int> GetCurrentVoiceSetIdAsync();
        Task<List<int>> GetCurrentPhraseIdsAsync();
        Task<object> GetCurrentPresetEnvironmentAsync(int presetIndex);
    }
}
