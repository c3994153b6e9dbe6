/*
 * Exposes a read-only map from each voice phrase master name to an integer index.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public interface IPiccoloVoicePhraseLabelToIndexProvider
    {
        IReadOnlyDictionary<VoicePhraseMasterName, int> VoicePhraseIndices { get; }
    }
}
