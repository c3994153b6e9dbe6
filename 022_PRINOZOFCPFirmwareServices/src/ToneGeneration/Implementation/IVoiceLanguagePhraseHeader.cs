/*
 * Holds one phrase header: its identifier, address and length, cue correction factor, combined
 * channel-and-mapping key and presentation type, all settable.
 */
namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public interface IVoiceLanguagePhraseHeader
    {
        int Id { get; set; }
        int Address { get; set; }
        int Length { get; set; }
        double CueCorrectionFactor { get; set; }
        int ChannelAndMappingKeyForVoiceIndicator { get; set; }
        PhrasePresentationType PhrasePresentationType { get; set; }
    }
}
