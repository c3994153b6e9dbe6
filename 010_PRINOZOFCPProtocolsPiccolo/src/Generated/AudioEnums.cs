/*
 * Integer-backed enums for audio settings: acoustic environment categories and tuning intents in a
 * first and a V2 numbering, coarse environments, applets, and one bitwise set of control flags.
 * The two category numberings give the same numbers different names, so a value must be read with
 * the enum it was written with.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The same number names a different category than in the first numbering: 0x8 is LowLevelNoise
    /// here but WindNoise in AdaptiveTuningAcousticEnvironmentCategories.
    /// </summary>
    public enum AdaptiveTuningAcousticEnvironmentCategoriesV2 : int
    {
        Invalid = 0x0,
        HighLevelSpeech = 0x1,
        HighLevelNoise = 0x2,
        TransportationNoiseSpeech = 0x3,
        LowLevelSpeech = 0x4,
        TransportationNoise = 0x5,
        WindNoiseSpeech = 0x6,
        WindNoise = 0x7,
        LowLevelNoise = 0x8,
        HighLevelMusic = 0x9,
        TransportationNoiseMusic = 0xA,
        WindNoiseMusic = 0xB,
        LowLevelMusic = 0xC,
    }

    public enum AdaptiveTuningAcousticEnvironment : int
    {
        Invalid = 0x0,
        WindNoise = 0x1,
        TransportationNoise = 0x2,
        HighLevel = 0x3,
        LowLevel = 0x4,
    }

    public enum AdaptiveTuningIntentsV2 : int
    {
        Implicit = 0x0,
        Speech = 0x1,
        Comfort = 0x2,
        Music = 0x3,
    }

    public enum AdaptiveTuningAcousticEnvironmentCategories : int
    {
        Invalid = 0x0,
        ModerateLoudRestaurant = 0x1,
        QuietRestaurantSpeech = 0x2,
        LargeRoomSpeech = 0x3,
        TransportationNoiseWithSpeech = 0x4,
        TransportationNoise = 0x5,
        DefaultHighLevel = 0x6,
        DefaultLowLevel = 0x7,
        WindNoise = 0x8,
    }

    public enum AudioApplets : int
    {
        DoNothing = 0x0,
        FeedbackCancellerInit = 0x2,
        InFieldBulkDelayInit = 0x3,
    }

    public enum AdaptiveTuningIntents : int
    {
        Automatic = 0x0,
        SpeechClarity = 0x1,
        ListeningComfort = 0x2,
    }

    /// <summary>
    /// Each member is a separate bit, so members combine with bitwise OR: ForceIndicatorLevel |
    /// InhibitAudioOutput is 0x201. HasFlag(None) is true for any value.
    /// </summary>
    [Flags]
    public enum AudSetControlFlagsV1ControlFlags : int
    {
        None = 0x0,
        ForceIndicatorLevel = 0x1,
        ForceDirectionalityCheck = 0x2,
        InhibitAudioOutput = 0x200,
        InhibitDtmfDetection = 0x400,

        // The live fitting mode the wired state machine (111) sets.
        LiveFittingMode = 0x4,
    }
}
