/*
 * Declares the numeric identifiers used by the protocol: feature ids, file types, fit types,
 * forced exception kinds, exception codes, a temperature threshold set, and I2c/I3c subsystems and
 * device ids. Each member's integer is the value that stands for it, and many ranges have gaps
 * that no member names. Several enums give more than one name to the same value. In that case
 * Enum.Parse accepts every spelling, but ToString on the value may return any of those names. Some
 * pairs of enums, such as FileTypeIdDefaultSet and FileTypeIds, share names and numbers yet are
 * separate types that need an explicit cast.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum FeatureIds
    {
        /// <summary>
        /// Zero is DoNothing, so default(FeatureIds) and any unset field of this type mean
        /// DoNothing.
        /// </summary>
        DoNothing = 0,
        /// <summary>
        /// Values 1 to 16 are the NoE2e spellings, and each has a counterpart exactly 16 higher.
        /// For example ToggleMuteNoE2e is 1 and ToggleMute is 17, and LeaveAtrNoE2e is 16 and
        /// LeaveAtr is 32.
        /// </summary>
        ToggleMuteNoE2e = 1,
        IncrementMemoryNoE2e = 2,
        DecrementMemoryNoE2e = 3,
        RefreshMemoryNoE2e = 4,
        HomeMemoryNoE2e = 5,
        IncrementVolumeNoE2e = 6,
        DecrementVolumeNoE2e = 7,
        SprinklerUpVolumeNoE2e = 8,
        SprinklerDownVolumeNoE2e = 9,
        IncrementTinnitusVolumeNoE2e = 10,
        DecrementTinnitusVolumeNoE2e = 11,
        IncrementTinnitusAndMicVolumeNoE2e = 12,
        DecrementTinnitusAndMicVolumeNoE2e = 13,
        SprinklerUpTinnitusVolumeNoE2e = 14,
        EnterAtrNoE2e = 15,
        LeaveAtrNoE2e = 16,
        ToggleMute = 17,
        IncrementMemory = 18,
        DecrementMemory = 19,
        RefreshMemory = 20,
        HomeMemory = 21,
        IncrementVolume = 22,
        DecrementVolume = 23,
        SprinklerUpVolume = 24,
        SprinklerDownVolume = 25,
        IncrementTinnitusVolume = 26,
        DecrementTinnitusVolume = 27,
        IncrementTinnitusAndMicVolume = 28,
        DecrementTinnitusAndMicVolume = 29,
        SprinklerUpTinnitusVolume = 30,
        EnterAtr = 31,
        LeaveAtr = 32,
        MuteStateSyncOnly = 33,
        MemorySyncOnly = 34,
        VolumeSyncOnly = 35,
        /// <summary>
        /// Later pairs follow other spacings. SprinklerDownTinnitusVolumeNoE2e (36) and its
        /// counterpart (37) sit one apart, while the balance group places the NoE2e forms at 45 to
        /// 48 and the others 4 higher at 49 to 52.
        /// </summary>
        SprinklerDownTinnitusVolumeNoE2e = 36,
        SprinklerDownTinnitusVolume = 37,
        TinnitusSyncOnly = 38,
        RotateVolumeNoE2e = 39,
        RotateVolume = 40,
        RotateTinnitusVolumeNoE2e = 41,
        RotateTinnitusAndMicVolumeNoE2e = 42,
        RotateTinnitusVolume = 43,
        RotateTinnitusAndMicVolume = 44,
        IncrementBalanceNoE2e = 45,
        DecrementBalanceNoE2e = 46,
        SprinklerUpBalanceNoE2e = 47,
        SprinklerDownBalanceNoE2e = 48,
        IncrementBalance = 49,
        DecrementBalance = 50,
        SprinklerUpBalance = 51,
        SprinklerDownBalance = 52,
        /// <summary>
        /// Value 53 has no name, nor do 59, 60, 66, 78, 79 and 81 to 88. Casting one of those
        /// integers to FeatureIds still succeeds, but Enum.IsDefined returns false for it.
        /// </summary>
        IncrementMemoryNoIndicator = 54,
        DecrementMemoryNoIndicator = 55,
        MemorySyncOnlyNoIndicator = 56,
        EnterAtrNoIndicator = 57,
        LeaveAtrNoIndicator = 58,
        ToggleFavoriteMemoryNoE2e = 61,
        ToggleTinnitusNoE2e = 62,
        PowerOffNoE2e = 63,
        ToggleStreamingNoE2e = 64,
        ToggleStreaming = 65,
        IncrementAccessoryStreamingVolumeNoE2e = 67,
        DecrementAccessoryStreamingVolumeNoE2e = 68,
        SprinklerUpAccessoryStreamingVolumeNoE2e = 69,
        SprinklerDownAccessoryStreamingVolumeNoE2e = 70,
        IncrementAccessoryStreamingVolume = 71,
        DecrementAccessoryStreamingVolume = 72,
        SprinklerUpAccessoryStreamingVolume = 73,
        SprinklerDownAccessoryStreamingVolume = 74,
        AccessoryStreamingVolumeSyncOnly = 75,
        TriggerManualAlert = 76,
        CancelAlert = 77,
        ToggleWiCrosTxMuteNoE2e = 80,
        PowerOff = 89,
        PowerOffRadio = 90,
        PowerOffRadioNoE2e = 91,
        /// <summary>
        /// The numbering jumps from 91 to 1000. Inside the upper range, 1002 to 1004, 1013 to 1075,
        /// 1136, 1155 to 1159 and 1181 are also unnamed.
        /// </summary>
        SaveAccessoryStreamingVolume = 1000,
        SaveAndUpdateAccessoryStreamingVolume = 1001,
        UpdateAccessoryStreamingVolume = 1005,
        StartUpMemory = 1006,
        PlayIndicator = 1007,
        EnterAutoSwitchMemory = 1008,
        ExitAutoSwitchMemory = 1009,
        EnterE2eAtr = 1010,
        LeaveE2eAtr = 1011,
        PlayTestIndicator = 1012,
        SetMemory = 1076,
        SetVolumeNoIndicator = 1077,
        SetTinnitusVolumeNoIndicator = 1078,
        SetLeaStreamingVolumeNoIndicator = 1079,
        SetBalanceNoIndicator = 1080,
        SetAccessoryStreamingVolumeNoIndicator = 1081,
        SetMute = 1082,
        SetTinnitusMute = 1083,
        SetNoiseControl = 1084,
        StartStopAccessoryStreaming = 1085,
        MuteAndSetUnmuteVolume = 1086,
        MuteTinnitusAndSetUnmuteVolume = 1087,
        RunSelfCheckDiagnostics = 1090,
        SetWiCrosTxMute = 1091,
        RequestPva = 1092,
        NotifyPvaStatus = 1093,
        DecrementGassVolume = 1094,
        IncrementGassVolume = 1095,
        ToggleAdaptiveTuningModeNoE2e = 1096,
        ToggleAdaptiveTuningMode = 1097,
        SetAdaptiveTuningModeNoE2e = 1098,
        SetUpVolume = 1099,
        SetDownVolume = 1100,
        SetUpAccessoryStreamingVolume = 1101,
        SetDownAccessoryStreamingVolume = 1102,
        SetUpTinnitusVolume = 1103,
        SetDownTinnitusVolume = 1104,
        SetEqualizerBassNoE2e = 1105,
        SetEqualizerMiddleNoE2e = 1106,
        SetEqualizerTrebleNoE2e = 1107,
        IncrementLeaStreamingVolumeNoE2e = 1108,
        DecrementLeaStreamingVolumeNoE2e = 1109,
        SprinklerDownLeaStreamingVolumeNoE2e = 1110,
        SprinklerUpLeaStreamingVolumeNoE2e = 1111,
        IncrementLeaStreamingVolume = 1112,
        DecrementLeaStreamingVolume = 1113,
        SprinklerDownLeaStreamingVolume = 1114,
        SprinklerUpLeaStreamingVolume = 1115,
        SetUpLeaStreamingVolume = 1116,
        SetDownLeaStreamingVolume = 1117,
        LeaStreamingVolumeSyncOnly = 1118,
        SetAshaStreamingVolumeNoIndicator = 1119,
        SetNoiseReductionStrengthNoE2e = 1120,
        SetWindReductionStrengthNoE2e = 1121,
        UnmuteSetUpVolume = 1122,
        UnmuteSetDownVolume = 1123,
        UnmuteSetUpTinnitusVolume = 1124,
        UnmuteSetDownTinnitusVolume = 1125,
        AcceptLeaPhoneCallNoE2e = 1126,
        RejectLeaPhoneCallNoE2e = 1127,
        TerminateLeaPhoneCallNoE2e = 1128,
        RequestUnlockDtmfKeysNoE2e = 1129,
        ToggleMuteOutputNoE2e = 1130,
        SetMicMute = 1131,
        PowerOnRadio = 1132,
        PowerOnRadioNoE2e = 1133,
        SetPowerRadioOn = 1134,
        DemoMemory = 1135,
        SetStreamingEqualizerBassNoE2e = 1137,
        SetStreamingEqualizerMiddleNoE2e = 1138,
        SetStreamingEqualizerTrebleNoE2e = 1139,
        SaveEqualizerGainsNoE2e = 1140,
        IncrementIsoStreamingVolumeNoE2e = 1141,
        DecrementIsoStreamingVolumeNoE2e = 1142,
        SprinklerDownIsoStreamingVolumeNoE2e = 1143,
        SprinklerUpIsoStreamingVolumeNoE2e = 1144,
        IncrementIsoStreamingVolume = 1145,
        DecrementIsoStreamingVolume = 1146,
        SprinklerDownIsoStreamingVolume = 1147,
        SprinklerUpIsoStreamingVolume = 1148,
        SetUpIsoStreamingVolume = 1149,
        SetDownIsoStreamingVolume = 1150,
        IsoStreamingVolumeSyncOnly = 1151,
        SetIsoStreamingVolumeNoIndicator = 1152,
        AcceptIsoPhoneCallNoE2e = 1153,
        RejectTerminateIsoPhoneCallNoE2e = 1154,
        StartBroadcastStreamingNoE2e = 1160,
        StopBroadcastStreamingNoE2e = 1161,
        ToggleBroadcastStreamingNoE2e = 1162,
        IncrementLeAudioStreamingVolumeNoE2e = 1163,
        DecrementLeAudioStreamingVolumeNoE2e = 1164,
        SprinklerDownLeAudioStreamingVolumeNoE2e = 1165,
        SprinklerUpLeAudioStreamingVolumeNoE2e = 1166,
        IncrementLeAudioStreamingVolume = 1167,
        DecrementLeAudioStreamingVolume = 1168,
        SprinklerDownLeAudioStreamingVolume = 1169,
        SprinklerUpLeAudioStreamingVolume = 1170,
        LeAudioStreamingVolumeSyncOnly = 1171,
        SetLeAudioStreamingVolumeNoIndicator = 1172,
        SetUpLeAudioStreamingVolume = 1173,
        SetDownLeAudioStreamingVolume = 1174,
        AcceptLeAudioPhoneCallNoE2e = 1175,
        RejectTerminateLeAudioPhoneCallNoE2e = 1176,
        MuteLeAudioAndSetUnmuteVolume = 1177,
        ToggleBroadcastStreaming = 1178,
        HomeMemoryNoE2eV2 = 1179,
        SetMicVolume = 1180,
        MediaControlTmiPlayMediaNoE2e = 1182,
        MediaControlTmiPauseMediaNoE2e = 1183,
        MediaControlTmiStopMediaNoE2e = 1184,
        MediaControlTmiPreviousTrackMediaNoE2e = 1185,
        MediaControlTmiNextTrackMediaNoE2e = 1186,
        SetBisSyncSuspended = 1187,
        ToggleBisSyncSuspended = 1188,
        ToggleBisSyncSuspendedNoE2e = 1189,
        ActivateMuteNoE2e = 1190,
        DeactivateMuteNoE2e = 1191,
        ActivateAdaptiveTuningModeNoE2e = 1192,
        DeactivateAdaptiveTuningModeNoE2e = 1193,
        SetAdaptiveTuningModeNoE2eV2 = 1194,

        // Spellings of the feedback canceller (022) and the self check (054): the memory it sets, the diagnostics it runs.
        MemoryControl = SetMemory,
        /// <summary>
        /// Members defined by reference to another member share that member's number, so Selfcheck
        /// and RunSelfCheckDiagnostics are both 1090 and compare equal.
        /// </summary>
        Selfcheck = RunSelfCheckDiagnostics,

        // Spellings of the communications tasks (111) for the features they plainly mean (the memory, volumes and mutes they
        // set, the broadcast they start and stop), and the relative volume they read.
        CurrentProgramValue = SetMemory,
        /// <summary>
        /// Because these names reuse values, parsing CurrentProgramValue yields the same 1076 as
        /// SetMemory. Likewise MicrophoneAbsoluteVolume and MICMUTE both yield 1180.
        /// </summary>
        MicrophoneAbsoluteVolume = SetMicVolume,
        /// <summary>
        /// MICMUTE and MicrophoneAbsoluteVolume equal SetMicVolume, so a C# switch cannot carry
        /// case labels for two of them: the compiler rejects the duplicate value.
        /// </summary>
        MICMUTE = SetMicVolume,
        SystemSetVolume = SetVolumeNoIndicator,
        MuteTinnitusV1 = SetTinnitusMute,
        SetTinnitusLevelV1 = SetTinnitusVolumeNoIndicator,
        NoMuteToggleTaskMap = MuteTinnitusAndSetUnmuteVolume,
        ASHALIGHTPLAINMICMUTE = SetAshaStreamingVolumeNoIndicator,
        LEALIGHTPLAINMICMUTE = SetLeaStreamingVolumeNoIndicator,
        LEAUDIOLIGHTPLAINMICMUTE = SetLeAudioStreamingVolumeNoIndicator,
        /// <summary>
        /// LA_BIX_Start and FieldTestStartStreaming are both 1160 and LA_BIX_Stop is 1161, so code
        /// receiving 1160 cannot tell which spelling a sender used.
        /// </summary>
        LA_BIX_Start = StartBroadcastStreamingNoE2e,
        FieldTestStartStreaming = StartBroadcastStreamingNoE2e,
        LA_BIX_Stop = StopBroadcastStreamingNoE2e,
        /// <summary>
        /// Unlike the aliases above it, this member and EXIT_TEST_MODE take new numbers, 1195 and
        /// 1196, continuing directly after SetAdaptiveTuningModeNoE2eV2 at 1194.
        /// </summary>
        MicrophoneRelativeVolume = 1195,
        // 096 HearingAidTest: the feature that leaves the test mode for the offline mode
        EXIT_TEST_MODE = 1196,
    }

    /// <summary>
    /// This set holds the same names and values as FileTypeIds from 0 to 19 and nothing beyond. A
    /// FileTypeIds value of 20, 21 or 22 cast to this type has no name.
    /// </summary>
    public enum FileTypeIdDefaultSet
    {
        System = 0,
        Directory = 1,
        Custom = 2,
        /// <summary>
        /// Values 3 to 7 are unnamed in both file type enums, so ContextData follows Custom with a
        /// gap.
        /// </summary>
        ContextData = 8,
        Log = 9,
        VoiceData = 10,
        ParameterMetadata = 11,
        FailsafeTest = 12,
        Package = 13,
        Script = 14,
        Cookie = 15,
        Trace = 16,
        BleFaultLog = 17,
        DnnModel = 18,
        PagedLog = 19
    }

    public enum FileTypeIds
    {
        System = 0,
        Directory = 1,
        Custom = 2,
        ContextData = 8,
        Log = 9,
        VoiceData = 10,
        ParameterMetadata = 11,
        FailsafeTest = 12,
        Package = 13,
        Script = 14,
        Cookie = 15,
        Trace = 16,
        BleFaultLog = 17,
        DnnModel = 18,
        PagedLog = 19,

        // File types that battery health and the bond handling (086, 054) read.
        BatteryLog = 20,
        BondInformationFile = 21,
        NvmBluetoothPairKey = 22,

        // The AFS file of a logical parameter context that the DFU scripts (022) save by id: the context data file.
        AfsLogicParameters = ContextData,
    }

    public enum FitTypeDefaultSet
    {
        Occluded = 0,
        Open = 1
    }

    /// <summary>
    /// Only two forced exception kinds exist, 0 and 1. Any other integer cast to this type is
    /// unnamed.
    /// </summary>
    public enum ForceExceptionTypes
    {
        ForcedException = 0,
        BleRadioAssert = 1
    }

    public enum GeneralExceptionCodes
    {
        None = 0,
        /// <summary>
        /// The SystemBootloader codes occupy 257 to 269 and the ApplicationBootloader codes 513 to
        /// 538, so a code's range shows which named group it belongs to. Values 1, 526 to 528, and
        /// those between the two blocks have no name.
        /// </summary>
        BootloaderDoubleException = 2,
        SystemBootloaderMiaCrcError = 257,
        SystemBootloaderUnsupportedMiaVersion = 258,
        SystemBootloaderSbdCrcError = 259,
        SystemBootloaderInvalidSbdSignature = 260,
        SystemBootloaderUnsupportedSbdVersion = 261,
        SystemBootloaderSptCrcError = 262,
        SystemBootloaderUnsupportedSptVersion = 263,
        SystemBootloaderAbdCrcError = 264,
        SystemBootloaderInvalidAbdSignature = 265,
        SystemBootloaderInvalidPartitionIndex = 266,
        SystemBootloaderInvalidBootloaderDestination = 267,
        SystemBootloaderBootloaderCrcError = 268,
        SystemBootloaderUnexpectedReturn = 269,
        ApplicationBootloaderAbdCrcError = 513,
        ApplicationBootloaderMiaCrcError = 514,
        ApplicationBootloaderApplicationKeyCrcError = 515,
        ApplicationBootloaderInvalidApplicationNumber = 516,
        ApplicationBootloaderInvalidApplicationSignature = 517,
        ApplicationBootloaderInvalidSectionCount = 518,
        ApplicationBootloaderApplicationSectionCrcError = 519,
        ApplicationBootloaderInvalidSectionType = 520,
        ApplicationBootloaderInvalidKey = 521,
        ApplicationBootloaderApplicationCrcError = 522,
        ApplicationBootloaderInvalidSectionSize = 523,
        ApplicationBootloaderInvalidApplicationEntryPoint = 524,
        ApplicationBootloaderCorruptVolatileSection = 525,
        ApplicationBootloaderUnsupportedSptVersion = 529,
        ApplicationBootloaderInvalidFirmwareIdentitySignature = 530,
        ApplicationBootloaderSptCrcError = 531,
        ApplicationBootloaderDioCrcError = 532,
        ApplicationBootloaderCalibrationError = 533,
        ApplicationBootloaderInvalidSptCount = 534,
        ApplicationBootloaderApplicationDecompressCollision = 535,
        ApplicationBootloaderApplicationDecompressCrcError = 536,
        ApplicationBootloaderInvalidDioConfig = 537,
        ApplicationBootloaderBadAlignment = 538
    }

    public enum HotBatteryTemperatureThresholdDefaultSet
    {
        /// <summary>
        /// The stored value is the position in the list, not the temperature in the name. For
        /// example e55C is 2, and each step up adds 5 to the named temperature.
        /// </summary>
        e45C = 0,
        e50C = 1,
        e55C = 2,
        e60C = 3
    }

    public enum I2cSubsystems
    {
        /// <summary>
        /// I2cSubsystems and I3cSubsystems both define SystemPower as 0, but they are separate
        /// types, so one cannot be assigned to the other without a cast.
        /// </summary>
        SystemPower = 0
    }

    public enum I3cDeviceIdentifiers
    {
        /// <summary>
        /// Master takes 0, which shifts the slave numbering by one: Slave0 is 1 and Slave2 is 3, so
        /// a slave's value is its index plus one.
        /// </summary>
        Master = 0,
        Slave0 = 1,
        Slave1 = 2,
        Slave2 = 3
    }

    public enum I3cSubsystems
    {
        SystemPower = 0
    }
}
