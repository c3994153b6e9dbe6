/*
 * Codes model usage selections 0 to 9, with four experimental slots at 4 to 7 between chirp
 * cancellation and speech enhancement boost.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DnnModelUsageSelectDefaultSet
    {
        SPEECH_ENHANCEMENT = 0,
        SPEECH_ENHANCEMENT_SPATIAL_FEATURES = 1,
        NULL_STEERING = 2,
        CHIRP_CANCELLATION = 3,
        EXPERIMENTAL1 = 4,
        EXPERIMENTAL2 = 5,
        EXPERIMENTAL3 = 6,
        EXPERIMENTAL4 = 7,
        SPEECH_ENHANCEMENT_BOOST = 8,
        SPEECH_PRESENCE_PROBABILITY = 9,
    }
}
