/*
 * Resolves a voice phrase name to its indicator context in the firmware metadata. A fixed map
 * gives each listed phrase a context id, and the single context with that id is looked up. One
 * method returns the context itself and the other only its name, both through the same lookup.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Parameters;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public static class VoicePhraseMasterNameExtensions
    {
        /// <summary>
        /// A phrase missing from this map makes the indexer inside the lookup throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly IReadOnlyDictionary<VoicePhraseMasterName, int> ContextIdsOfVoicePhrases =
            new Dictionary<VoicePhraseMasterName, int>
        {
            [VoicePhraseMasterName.LowBattery] = 28,

            [VoicePhraseMasterName.EmergencyManagementAlertSent] = 119,
            [VoicePhraseMasterName.EmergencyManagementAlertReceived] = 121,
            [VoicePhraseMasterName.EmergencyManagementAlertCanceled] = 120,
            [VoicePhraseMasterName.EmergencyManagementAlertFailure] = 118,

            [VoicePhraseMasterName.VolumeControlDefault] = 45,
            [VoicePhraseMasterName.VolumeControlLouder] = 44,
            [VoicePhraseMasterName.VolumeControlSofter] = 52,
            [VoicePhraseMasterName.VolumeControlMaximum] = 46,
            [VoicePhraseMasterName.VolumeControlMinimum] = 47,

            [VoicePhraseMasterName.PhoneLeftBehind] = 262
        };

        public static string GetIndicatorContextName(this VoicePhraseMasterName phraseName, ILogicalFirmwareMetadata logicalFirmwareMetadata)
        {
            // Single throws unless exactly one context has the mapped id, so metadata that lacks
            // that context, or has it twice, fails here. For example, LowBattery matches only the
            // context whose Id is 28.
            return logicalFirmwareMetadata.Contexts.Single(x => x.Id == ContextIdsOfVoicePhrases[phraseName]).Name;
        }

        public static ILogicalParameterContext GetIndicatorContex(this VoicePhraseMasterName phraseName, ILogicalFirmwareMetadata logicalFirmwareMetadata)
        {
            return logicalFirmwareMetadata.Contexts.Single(x => x.Id == ContextIdsOfVoicePhrases[phraseName]);
        }
    }
}
