/*
 * Interprets CompatibilityResults flags for update decisions. Each test requires the AfsFileSystem
 * flag together with the flags for the relevant file.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility
{
    public static class CompatibilityResultsExtensions
    {
        public static bool GetIsMinimumCompatibilityToPerformUpdateMet(this CompatibilityResults compatibilityResults, bool voiceDataFileMustBeAccessed)
        {
            // HasFlag with a combined value is true only when every bit in it is set, so both
            // flags are required here.
            var result = compatibilityResults.HasFlag(CompatibilityResults.AfsFileSystem | CompatibilityResults.ParameterScriptFile);
            if (voiceDataFileMustBeAccessed)
            {
                // Accessing voice data needs only the voice data version flag, not the stricter
                // save flag.
                result &= compatibilityResults.HasFlag(CompatibilityResults.VoiceDataFileAfsVersionCompatible);
            }

            return result;
        }

        public static bool GetCanSaveContextFiles(this CompatibilityResults compatibilityResults) => compatibilityResults.HasFlag(CompatibilityResults.AfsFileSystem | CompatibilityResults.ContextFiles);

        public static bool GetCanSaveCompressedVoiceDataFile(this CompatibilityResults compatibilityResults) => compatibilityResults.HasFlag(CompatibilityResults.AfsFileSystem | CompatibilityResults.VoiceDataFileCanBeSavedAndIsCompletelyCompatible);

        /// <summary>
        /// Removes only the two optional-file flags, leaving all other flags unchanged.
        /// </summary>
        public static CompatibilityResults ExceptBondAndBroadcastFiles(this CompatibilityResults results) => results & ~(CompatibilityResults.BondKeyFile | CompatibilityResults.BroadcastIsochronousStreamRecordsFile);
    }
}
