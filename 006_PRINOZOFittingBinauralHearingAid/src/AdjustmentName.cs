namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// Names the setting a conflict is about. Only compared by name.
    /// </summary>
    public enum AdjustmentName
    {
        ApplePhoneCallStreamingEqualizerAdjustment,
        AutomaticLevelChangeEnabled,
        BroadcastAutoStartStopAdjustment,
        BroadcastMicrophoneAttenuationLevelAdjustment,
        DirectionalityMode,
        DirectionalitySwitching,
        DirectionalityTimeConstants,
        EnvironmentName,
        FavoriteButtonAction,
        GestureAdjustments,
        GlobalAccessoryStreamingMicAttenuation,
        IndicatorEnabled,
        IndicatorFrequency,
        IndicatorPhrase,
        IndicatorPreCueEnabled,
        IndicatorStyle,
        IsLedEnabledAdjustment,
        MemoryFourInRotation,
        MiniRemoteMicStreamingEqualizerAdjustment,
        NuanceStreamingEqualizerAdjustment,
        NuanceTableMicStreamingMicAttenuation,
        OtherEqualizerAdjustment,
        OtherMicrophoneAttenuationLevelAdjustment,
        PhoneEqualizerAdjustment,
        PhoneMicStreamingMicAttenuation,
        RemoteMicStreamingEqualizerAdjustment,
        SpeechLanguage,
        TvStreamerBroadcastEqualizerAdjustment,
        TvStreamingEqualizerAdjustment,
        VolumeControlScheme,
        ZenrovioUnicastEqualizerAdjustment,
        ZenrovioUnicastMicrophoneAttenuationLevelAdjustment,
        // 096 Indicators: the speech alert tone options of an indicator event, which the conflict
        // manager reports as the pre-cue (the alert tone before a spoken indicator)
        IndicatorsEventOptions = IndicatorPreCueEnabled,
    }
}
