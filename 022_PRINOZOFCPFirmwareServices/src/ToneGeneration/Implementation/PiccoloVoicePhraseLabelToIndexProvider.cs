/*
 * Maps voice phrase names to fixed integer indices. The table is a single static dictionary shared
 * by every instance, and the instance property returns that same table. It holds eleven entries,
 * numbered 4 through 14 with no gaps.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class PiccoloVoicePhraseLabelToIndexProvider : IPiccoloVoicePhraseLabelToIndexProvider
    {

        public IReadOnlyDictionary<VoicePhraseMasterName, int> VoicePhraseIndices => DefaultVoicePhraseLabelIndices;

        /// <summary>
        /// The table is built once, when the type is first used. A name not listed here has no key,
        /// so indexing the dictionary with it throws KeyNotFoundException, while TryGetValue
        /// returns false.
        /// </summary>
        private static readonly IReadOnlyDictionary<VoicePhraseMasterName, int> DefaultVoicePhraseLabelIndices = new Dictionary<VoicePhraseMasterName, int>
        {
            [VoicePhraseMasterName.LowBattery] = 4,
            [VoicePhraseMasterName.EmergencyManagementAlertSent] = 5,
            [VoicePhraseMasterName.EmergencyManagementAlertReceived] = 6,
            [VoicePhraseMasterName.EmergencyManagementAlertCanceled] = 7,
            [VoicePhraseMasterName.VolumeControlDefault] = 8,
            [VoicePhraseMasterName.VolumeControlLouder] = 9,
            [VoicePhraseMasterName.VolumeControlSofter] = 10,
            [VoicePhraseMasterName.VolumeControlMaximum] = 11,
            [VoicePhraseMasterName.VolumeControlMinimum] = 12,
            [VoicePhraseMasterName.EmergencyManagementAlertFailure] = 13,
            [VoicePhraseMasterName.PhoneLeftBehind] = 14
        };
    }
}
