using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public static class FirmwarePlatformVoicePhraseExtensions
    {
        /// <summary>
        /// The voice phrase generation of a platform's phrase sets, as the callers pair them: the SSI phrase provider
        /// writes SsiLanguage_Reserved4 phrases for the platforms before Piccolo, and the program lists the Gen2 sets
        /// for the Piccolo aids. An Unknown platform throws, as IsPiccolo does.
        /// </summary>
        public static VoicePhraseGeneration GetVoicePhraseGenerationForPlatform(this FirmwarePlatform firmwarePlatform)
        {
            return firmwarePlatform.IsPiccolo() ? VoicePhraseGeneration.Gen2 : VoicePhraseGeneration.SsiLanguage_Reserved4;
        }
    }
}
