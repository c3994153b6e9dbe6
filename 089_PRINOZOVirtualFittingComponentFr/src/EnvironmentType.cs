namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Kind of a listening environment; names without a registered type are Simple.
    /// </summary>
    public enum EnvironmentType
    {
        Simple,
        Disabled,
        Telephone,
        TelephoneOffsets,
        ReceiveStreamingOffsets,

        // Kinds the environment rules test for; no registered EnvironmentName carries them yet.
        Music,
        Automatic,
        AutomaticOffset,
        LoopIn,
        InductiveCoupler,
        FrequencyModulated,

        /// <summary>Spellings of feature and view files for the kinds above.</summary>
        Phone = Telephone,
        Telecoil = Telephone,
        Streaming = ReceiveStreamingOffsets,
        General = Simple,

        // Environment types the binaural resolver, indicators, preset movement and parameter transformations (006, 039, 004, 054)
        // compare with: values of their own.
        Default = 13,
        Personal,
        Offset,
        ReceiveStreaming,
        TelecoilReceiveStreaming,
        PhoneReceiveStreaming,
        BturArbitration,
        FirmwareArbitration,

        // 065: the offsets' spellings; the microphone, VoIP phone and tinnitus kinds: values of their own
        PhoneOffset = TelephoneOffsets,
        ReceiveStream = ReceiveStreamingOffsets,
        Mic = 21,
        PhoneVoIP,
        Tinnitus,

        // 096 Reports: device guide memory kinds
        BluetoothStreaming = 11,
        UniversalWatchSound = 12,
    }
}
