/*
 * Manages voice indicator phrases on a device. It writes phrases by master name or by phrase ID,
 * checks whether phrase data on the device is valid, reads the current voice set, phrase IDs and
 * preset environments, and resolves conflicting preset names. Most calls take a voice set ID
 * alongside the phrases.
 */
using Nito.AsyncEx;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters;
using PRINOZO.TeldeLia.Parameters;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public interface IIndicatorPhraseService
    {
        VoicePhraseGeneration PhraseGeneration { get; }
        Task UpdateIndicatorPhraseByMasterIdAsync(string masterVoicePhrase, int voiceSetId, int index);
        /// <summary>
        /// commitWrites defaults to true, so a single call commits unless the caller passes false.
        /// </summary>
        Task UpdateIndicatorPhraseAsync(int voicePhraseId, int index, bool commitWrites = true);
        /// <summary>
        /// Phrases are keyed by int, the same shape IsVoicePhraseDataOnDeviceValidAsync checks;
        /// both take the emergency management flag, which defaults to false.
        /// </summary>
        Task UpdateIndicatorPhrasesAsync(IReadOnlyDictionary<int, string> masterVoicePhrases, int voiceSetId, bool hasEmergencyManagementFeature = false);
        /// <summary>
        /// Checks only the listed phrases; UpdateSpecificIndicatorPhrasesAsync writes the same kind
        /// of collection.
        /// </summary>
        Task<bool> CheckIfSpecificPhraseDataOnDeviceIsValidAsync(IReadOnlyCollection<VoicePhraseMasterName> phrasesToCheck, int voiceSetId);
        Task UpdateSpecificIndicatorPhrasesAsync( IReadOnlyCollection<VoicePhraseMasterName> phrases, int voiceSetId);
        Task<bool> IsVoicePhraseDataOnDeviceValidAsync(IReadOnlyDictionary<int, string> masterPresetVoicePhrases, int voiceSetId, bool hasEmergencyManagementFeature = false);
        Task<int> GetCurrentVoiceSetIdAsync();
        Task<List<int>> GetCurrentPhraseIdsAsync();
        Task<object> GetCurrentPresetEnvironmentAsync(int presetIndex);
        Task ResolveConflictingPresetNamesAsync();
        Task WriteMemoryVoicePhrasesForHearingProtectionAsync();
    }
}
