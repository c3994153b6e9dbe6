namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// The group a conflict is shown under. Only compared by name.
    /// </summary>
    public enum PairingConflictCategory
    {
        ApplePhoneCallStreamingSound,
        BroadcastAccessoryAutoStart,
        BroadcastAccessoryMicReduction,
        Directionality,
        Indicators,
        Memories,
        MicrophoneSettingsPerMemory,
        MiniRemoteMic,
        NuanceTableMic,
        OtherAccessoryEqualizer,
        OtherAccessoryMicReduction,
        PhoneEqualizer,
        PhoneStreamingEqualizer,
        PhoneStreamingSound,
        RemoteControl,
        RemoteMicStreaming,
        SetButtonAssignment,
        TVStreaming,
        TvStreamerAccessoryEqualizer,
        ZenrovioUnicastAccessoryEqualizer,
        ZenrovioUnicastAccessoryMicReduction,

        // 096 wireless configuration: the categories its conflict view titles that no resolver sets
        StreamBoostMemoryAssignment,
        OtherAccessoryDirectionality,
        OtherAccessoryDirectionalMicLevel,
        WirelessStreamingMicrophoneSensitivity,
    }
}
