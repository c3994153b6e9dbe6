/*
 * Plain data holder for one voice phrase's header: identifier, address, length, cue correction
 * factor, slot key and presentation type. The parameterless constructor sets all numbers to zero
 * and the type to None. The other constructor copies its arguments. VoiceLanguageParameterProvider
 * uses the slot key as the array index for the four numeric header values.
 */
namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class VoiceLanguagePhraseHeader : IVoiceLanguagePhraseHeader
    {
        public int Id { get; set; }

        public int Address { get; set; }

        public int Length { get; set; }

        public double CueCorrectionFactor { get; set; }

        public int ChannelAndMappingKeyForVoiceIndicator { get; set; }

        public PhrasePresentationType PhrasePresentationType { get; set; }

        public VoiceLanguagePhraseHeader()
        {
            ChannelAndMappingKeyForVoiceIndicator = 0;
            Id = 0;
            CueCorrectionFactor = 0;
            Address = 0;
            Length = 0;
            PhrasePresentationType = PhrasePresentationType.None;
        }

        /// <summary>
        /// phraseIndex is stored as ChannelAndMappingKeyForVoiceIndicator, the slot key used for
        /// indexing.
        /// </summary>
        public VoiceLanguagePhraseHeader(int phraseIdentifier, int phraseAddress, int phraseLength, double cueCorrFactor, int phraseIndex, PhrasePresentationType phraseType)
        {
            Id = phraseIdentifier;
            Address = phraseAddress;
            Length = phraseLength;
            CueCorrectionFactor = cueCorrFactor;
            ChannelAndMappingKeyForVoiceIndicator = phraseIndex;
            PhrasePresentationType = phraseType;
        }
    }
}
