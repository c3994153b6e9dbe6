/*
 * Adds two things to the phrase parameter provider: a map from phrase master names to indices, and
 * two asynchronous operations on phrases keyed by slot index. One operation checks a set of
 * phrases and returns a slot-keyed map; the other writes them.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public interface IIndicatorPhraseParameterProviderPiccolo : IIndicatorPhraseParameterProvider
    {
        IReadOnlyDictionary<VoicePhraseMasterName, int> VoicePhraseIndices { get; }
        /// <summary>
        /// Takes and returns maps keyed by slot index, so each slot holds at most one phrase.
        /// </summary>
        Task<IReadOnlyDictionary<int, IVoicePhrase>> CheckForSpecificInvalidPhrasesAsync(IReadOnlyDictionary<int, IVoicePhrase> phrasesBySlotIndex);
        Task WriteSpecificPhrasesAsync(IReadOnlyDictionary<int, IVoicePhrase> phrasesBySlotIndex);
    }
}
