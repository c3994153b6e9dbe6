/*
 * Enums for memory-variable settings, many of them DefaultSet copies of enums elsewhere in this
 * namespace with the same names and numbers. A twin pair must change together, because a value
 * cast from one to the other keeps its member name only while both list it at the same number.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Only stream id 0x2 is listed; default(AudStreamIds) is 0, which names no member.
    /// </summary>
    public enum AudStreamIds : int
    {
        AudSoundLevelMeter = 0x2,
    }

    public enum AccessoryStreamingSourceTypes : int
    {
        TvsMic = 0x0,
        TvsLineIn = 0x1,
        TvsSpdif = 0x2,
        TvsHdmi = 0x3,
        MfaOmniMic = 0x4,
        MfaDirectionalMic = 0x5,
        MfaLineIn = 0x6,
        MfaTelecoil = 0x7,
        MfaDai = 0x8,
        MfaA2dp = 0x9,
        MfaHandsFreePhoneCall = 0xA,
        RemoteMic = 0xB,
        NuanceMic = 0xC,
        NuanceLineIn = 0xD,
        DeviceList = 0xE,
    }

    public enum AdaptiveTuningModeDefaultSet : int
    {
        StaticEdgeMode = 0x0,
        DynamicEdgeMode = 0x1,
    }

    /// <summary>
    /// Mirrors AdaptiveTuningAcousticEnvironmentCategories value by value. It does not match the V2
    /// numbering below, where 0x1 is HighLevelSpeech rather than ModerateLoudRestaurant.
    /// </summary>
    public enum AdaptiveTuningAcousticEnvironmentCategoryDefaultSet : int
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

    public enum AdaptiveTuningAcousticEnvironmentCategoryV2DefaultSet : int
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

    /// <summary>
    /// Same numbers as AdaptiveTuningAcousticEnvironment; its WindNoise is 0x1, not the 0x8 of the
    /// category enums.
    /// </summary>
    public enum AdaptiveTuningAcousticEnvironmentDefaultSet : int
    {
        Invalid = 0x0,
        WindNoise = 0x1,
        TransportationNoise = 0x2,
        HighLevel = 0x3,
        LowLevel = 0x4,
    }

    /// <summary>
    /// Hiz is 0 and so is the default.
    /// </summary>
    public enum AudioInputBiasConnectionDefaultSet : int
    {
        Hiz = 0x0,
        Vssa = 0x1,
        Vreg = 0x2,
        VregDiv2 = 0x3,
        Vmic = 0x4,
        VmicDiv2 = 0x5,
    }

    public enum AdaptiveTuningAcousticIntentV2DefaultSet : int
    {
        Implicit = 0x0,
        Speech = 0x1,
        Comfort = 0x2,
        Music = 0x3,
    }

    /// <summary>
    /// Like AudioApplets, it skips 0x1, so FeedbackCancellerInit is 0x2.
    /// </summary>
    public enum AudioAppletDefaultSet : int
    {
        DoNothing = 0x0,
        FeedbackCancellerInit = 0x2,
        InFieldBulkDelayInit = 0x3,
    }

    public enum AdaptiveTuningAcousticIntentDefaultSet : int
    {
        Automatic = 0x0,
        SpeechClarity = 0x1,
        ListeningComfort = 0x2,
    }

    public enum AccessPoints : int
    {
        /// <summary>
        /// Names count from 1 and values from 0: AccessPointN equals N − 1, so AccessPoint7 is 0x6.
        /// </summary>
        AccessPoint1 = 0x0,
        AccessPoint2 = 0x1,
        AccessPoint3 = 0x2,
        AccessPoint4 = 0x3,
        AccessPoint5 = 0x4,
        AccessPoint6 = 0x5,
        AccessPoint7 = 0x6,
    }

    /// <summary>
    /// Same members and numbers as AccessoryStreamingSourceTypes above, 0x0 through 0xE.
    /// </summary>
    public enum AccessoryStreamingSourceTypeDefaultSet : int
    {
        TvsMic = 0x0,
        TvsLineIn = 0x1,
        TvsSpdif = 0x2,
        TvsHdmi = 0x3,
        MfaOmniMic = 0x4,
        MfaDirectionalMic = 0x5,
        MfaLineIn = 0x6,
        MfaTelecoil = 0x7,
        MfaDai = 0x8,
        MfaA2dp = 0x9,
        MfaHandsFreePhoneCall = 0xA,
        RemoteMic = 0xB,
        NuanceMic = 0xC,
        NuanceLineIn = 0xD,
        DeviceList = 0xE,
    }

    public enum AidTypeDefaultSet : int
    {
        Unknown = 0x0,
        OmniOnly = 0x1,
        OmniDirectional = 0x2,
        Directional = 0x3,
    }

    public enum ActivityMonitoringClassifications : int
    {
        /// <summary>
        /// Other is 0, so an unset classification reads as Other.
        /// </summary>
        Other = 0x0,
        Walking = 0x1,
        Running = 0x2,
        Biking = 0x3,
        LyingDown = 0x4,
        SitStand = 0x5,
        Aerobics = 0x6,
    }

    public enum AnalogAudioInputSourceDefaultSet : int
    {
        /// <summary>
        /// AnalogAudioInputMute at 0x4 follows the four source values 0x0 to 0x3.
        /// </summary>
        AnalogAudioInput0Or4 = 0x0,
        AnalogAudioInput1Or5 = 0x1,
        AnalogAudioInput2 = 0x2,
        AnalogAudioInput3 = 0x3,
        AnalogAudioInputMute = 0x4,
    }
}
