/*
 * Declares the integer and byte enumerations of a device protocol. They cover record, error and
 * service identifiers, reboot, reinit and test selectors, stream, button and UI control
 * identifiers, and FlagsAttribute bit sets for control, test and feature requests. No type holds
 * state or behaviour. Each value is a fixed name over a fixed number, and casting an integer to
 * any of these types is never checked against the members. Several types come as versioned or
 * DefaultSet siblings whose shared names do not always share numbers. Some members are aliases
 * that share a value with another member.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated 
{
    /// <summary>
    /// Record identifiers are explicit and sparse: 0 to 44, 50 to 53, 60 to 63, and 69 to 99, plus
    /// All at 255. The type has no FlagsAttribute, so All is an ordinary value and not a mask. An
    /// integer that falls in a gap, such as 45, still casts to this type, but Enum.IsDefined
    /// returns false for it and ToString prints the digits.
    /// </summary>
    public enum QSpyRecordIds : int
    {
        Reset = 0,
        QepStateEntry = 1,
        QepStateExit = 2,
        QepStateInit = 3,
        QepInitialTransition = 4,
        QepInternalTransition = 5,
        QepTransition = 6,
        QepIgnored = 7,
        QepDispatch = 8,
        QepUnhandled = 9,
        QfActiveAdd = 10,
        QfActiveRemove = 11,
        QfActiveSubscribe = 12,
        QfActiveUnsubscribe = 13,
        QfActivePostFifo = 14,
        QfActivePostLifo = 15,
        QfActiveGet = 16,
        QfActiveGetLast = 17,
        QfEventQueueInit = 18,
        QfEventQueuePostFifo = 19,
        QfEventQueuePostLifo = 20,
        QfEventQueueGet = 21,
        QfEventQueueGetLast = 22,
        QfMemoryPoolInit = 23,
        QfMemoryPoolGet = 24,
        QfMemoryPoolPut = 25,
        QfPublish = 26,
        /// <summary>
        /// A named member at 27, so a record carrying this number prints as a name rather than as
        /// digits.
        /// </summary>
        QfReserved8 = 27,
        QfNew = 28,
        QfGarbageCollectAttempt = 29,
        QfGarbageCollect = 30,
        QfTick = 31,
        QfTimerEventArm = 32,
        QfTimerEventAutoDisarm = 33,
        QfTimerEventDisarmAttempt = 34,
        QfTimerEventDisarm = 35,
        QfTimerEventRearm = 36,
        QfTimerEventPost = 37,
        QfTimerEventCounter = 38,
        QfCriticalEntry = 39,
        QfCriticalExit = 40,
        QfIsrEntry = 41,
        QfIsrExit = 42,
        QfIntDisable = 43,
        QfIntEnable = 44,
        QkMutexLock = 50,
        QkMutexUnlock = 51,
        QkSchedule = 52,
        /// <summary>
        /// The four dictionary records take 60 to 63, set apart from the state and framework
        /// records below them.
        /// </summary>
        SignalDictionary = 60,
        ObjectDictionary = 61,
        FunctionDictionary = 62,
        UserDictionary = 63,
        /// <summary>
        /// Assert stands alone at 69, and the User records run without a gap from 70 to 99. A new
        /// member needs a free number. Changing an existing number would change what every integer
        /// already in use decodes to.
        /// </summary>
        Assert = 69,
        UserNfmiRadio = 70,
        UserBleRadio = 71,
        UserAfs = 72,
        UserImu = 73,
        UserLocalUi = 74,
        UserUiCentral = 75,
        UserIpc = 76,
        UserPiccolo = 77,
        UserPam = 78,
        UserPti = 79,
        UserIcc = 80,
        UserVUart = 81,
        UserSystemControl = 82,
        UserNvmIf = 83,
        UserBlinky = 84,
        UserApm = 85,
        UserPdlCentral = 86,
        UserStreamingManager = 87,
        UserWiCros = 88,
        UserPiccoloEns = 89,
        UserRic = 90,
        UserEmergencyManagement = 91,
        UserE2eSigProc = 92,
        UserDfuAgent = 93,
        UserMultimodal = 94,
        UserPiccoloMms = 95,
        UserDdl = 96,
        UserLed = 97,
        UserSystemPower = 98,
        UserProximitySensor = 99,
        /// <summary>
        /// All sits at 255, far above the highest other record, so a range check like value &lt;=
        /// UserProximitySensor excludes it.
        /// </summary>
        All = 255,
    }
    
    /// <summary>
    /// Error identifiers are listed in ascending order but are far from dense. The generic codes
    /// take 0 to 5 and 128, and the named codes lie scattered up to 4874. An error number with no
    /// member, such as 6, still casts to this type and prints as digits.
    /// </summary>
    public enum QpErrorIds : int
    {
        UnhandledCase = 0,
        NotImplemented = 1,
        InternalError = 2,
        NotSupported = 3,
        InvalidHandle = 4,
        OutOfRange = 5,
        DevForcedException = 128,
        /// <summary>
        /// C# accepts two members with the same number without a warning. A new code must therefore
        /// be checked against every value here, for example 256, 259, 261, 264 and 265 in this run,
        /// or it silently becomes an alias.
        /// </summary>
        AfsUnhandledCase = 256,
        AfsNotSupported = 259,
        AfsOutOfRange = 261,
        AfsInvalidLogHandle = 264,
        AfsFileNotFound = 265,
        BleRadioReboot = 520,
        BleUnhandledCase = 521,
        BleRadioWakeupTimeout = 522,
        BufferInvalidBufferPointers = 712,
        MmUnhandledCase = 3328,
        MmInternalError = 3330,
        NfmiUnhandledCase = 3648,
        NfmiRadioError = 3656,
        NvmUnhandledCase = 3712,
        NvmWriteTimeout = 3720,
        NvmBatteryDoorWriteTimeout = 3721,
        PamInternalError = 4098,
        PiccoloUnhandledCase = 4112,
        PiccoloNotImplemented = 4113,
        PiccoloInternalError = 4114,
        PiccoloNotSupported = 4115,
        PiccoloNotProgrammingMode = 4120,
        PiccoloUnrecognizedCommand = 4121,
        PiccoloInvalidParameterReference = 4122,
        PiccoloCommandLengthError = 4123,
        PiccoloCommandError = 4124,
        PiccoloUnauthorized = 4125,
        PiccoloFileOpen = 4126,
        PiccoloKeepAliveTimeout = 4127,
        PtiNoRequestBufferWithPti = 4168,
        PtiNonSsiSingleByteRequestPacket = 4169,
        PtiUnsupportedI2cAckPacket = 4170,
        PtiNormalRxWithoutFinishingTx = 4171,
        RfUnhandledCase = 4480,
        RfTestCommandTooLong = 4488,
        RicUnhandledCase = 4608,
        SystemUnhandledCase = 4864,
        SystemInternalError = 4866,
        SystemNotSupported = 4867,
        SystemI2cBusError = 4868,
        SystemI2cTimeout = 4869,
        SystemUnexpectedConfiguration = 4872,
        ImuFifoInvalidNumSamples = 4873,
        SystemI3cTimeout = 4874,
    }
    
    /// <summary>
    /// Identifiers spread from 0 to 1902 with wide gaps, and there is no FlagsAttribute. Bitwise
    /// combination therefore has no meaning here, and any number between members is simply unnamed.
    /// </summary>
    public enum QueryableEnumerationDefinitionIds : int
    {
        AccessoryStreamingSourceType = 0,
        StreamType = 5,
        UiControlObjectId = 7,
        FeatureId = 13,
        LocalUiEvent = 15,
        LocalUiObjectId = 24,
        AudioApplet = 26,
        RemoteControlButton = 30,
        AccessPoint = 44,
        ConnectedDeviceId = 45,
        QSpyObjectId = 46,
        QSpyRecordId = 47,
        BleStreamType = 49,
        E2eCommandId = 1006,
        ForceExceptionType = 1015,
        QueryableEnumerationDefinitions = 1101,
        PpsMemoryTargetId = 1200,
        ReinitTargetMemory = 1300,
        RebootBootType = 1310,
        RebootPartition = 1311,
        DeviceManufacturingDataId = 1320,
        /// <summary>
        /// The second version takes the next number, 1321. It sits beside 1320 instead of replacing
        /// it, so both remain valid identifiers.
        /// </summary>
        DeviceManufacturingDataIdV2 = 1321,
        DfuRequest = 1402,
        DfuControlParcel = 1404,
        LedFunction = 1722,
        LedType = 1723,
        LedPattern = 1724,
        IssStreamId = 1900,
        VisibleIndicatorFeature = 1902,
    }
    
    /// <summary>
    /// Each member has the same name and number as its ServiceIds counterpart (1, 2, 3, 6, 7, 8),
    /// so a cast between the two types keeps the name for these six. None, LegacySsi, DfuScript and
    /// I2cAck have no counterpart here and would cast to unnamed values.
    /// </summary>
    public enum QueryableServiceIds : int
    {
        Supervisor = 1,
        Programming = 2,
        RealTime = 3,
        EventNotification = 6,
        Multimodal = 7,
        Isochronous = 8,
    }
    
    /// <summary>
    /// The underlying type is byte, so every member must lie in 0 to 255, and an int above 255 cast
    /// in an unchecked context keeps only its low eight bits. Invalid is 0, the default value, so
    /// an unset code reads as Invalid. The number 3 has no member.
    /// </summary>
    public enum RFGroupEventCode : byte
    {
        Invalid = 0,
        StatusChanged = 1,
        ControlsChanged = 2,
        AncsPing = 4,
        TestResult = 5,
        BlePairedDeviceListChanged = 6,
        BroadcastDeviceListChanged = 7,
        AuracastSourceFound = 8,
        AuracastStatusChanged = 9,
    }
    
    /// <summary>
    /// Invalid, StatusChanged and ControlsChanged take 0, 1 and 2 here, as in the RF,
    /// SmartReminders, System and UI event code types. Each is a distinct type, though, so
    /// comparing codes across groups needs a cast to byte.
    /// </summary>
    public enum RICGroupEventCode : byte
    {
        Invalid = 0,
        StatusChanged = 1,
        ControlsChanged = 2,
        SensorModeRequestCompleted = 3,
    }
    
    /// <summary>
    /// Repeats the three members of RebootBootTypesV1 at the same numbers and adds DfuTestMode at
    /// 86. Any RebootBootTypesV1 value therefore casts into this type with its name intact, and the
    /// reverse holds for every value except 86.
    /// </summary>
    public enum RebootBootTestTypes : int
    {
        Reset = 0,
        FactoryMode = 18,
        DfuMode = 22,
        DfuTestMode = 86,
    }
    
    public enum RebootBootTypesV1 : int
    {
        Reset = 0,
        FactoryMode = 18,
        DfuMode = 22,
    }
    
    /// <summary>
    /// CurrentBoot, Partition1 and Partition2 each share their number with an alias. For 0, 1 or 2,
    /// ToString and Enum.GetName return one of the two names, and which one is not specified, so
    /// compare values rather than strings.
    /// </summary>
    public enum RebootPartitionsV1 : int
    {
        CurrentBoot = 0,
        Partition1 = 1,
        Partition2 = 2,

        // The spellings the DFU rollback helper (086) uses for these partitions.
        ActivePartition = CurrentBoot,
        First = Partition1,
        Second = Partition2,
    }
    
    /// <summary>
    /// Uses 0 to 4 and 255 for the same names as ReinitTestMemories, but 5 is None here and Virtual
    /// there. A numeric cast between the two types silently turns one meaning into the other, so
    /// conversions should go by name.
    /// </summary>
    public enum ReinitTargetMemoriesV1 : int
    {
        Memory1 = 0,
        Memory2 = 1,
        Memory3 = 2,
        Memory4 = 3,
        Memory5 = 4,
        Current = 255,

        // Targets of another generation (086, 111), numbered after the five memories, below Current (the field is one byte).
        None = 5,
        AllMemories = 6,
        RestoreDefaultNVMAndRAM = 7,
    }
    
    /// <summary>
    /// Illegal at 99 and DfuTestReinit at 185 have no counterpart in ReinitTargetMemoriesV1, so a
    /// cast from this type to that one yields unnamed values for them.
    /// </summary>
    public enum ReinitTestMemories : int
    {
        Memory1 = 0,
        Memory2 = 1,
        Memory3 = 2,
        Memory4 = 3,
        Memory5 = 4,
        Virtual = 5,
        Illegal = 99,
        DfuTestReinit = 185,
        Current = 255,
    }
    
    /// <summary>
    /// Short presses take 0 to 15 and long presses 16 to 31, with the long press of button b at b
    /// plus 16. For any member, value &amp; 15 gives the button and value / 16 gives 0 for short or
    /// 1 for long. For example, Button3LongPress is 19: 19 &amp; 15 = 3 and 19 / 16 = 1.
    /// </summary>
    public enum RemoteControlButtonDefaultSet : int
    {
        Button0ShortPress = 0,
        Button1ShortPress = 1,
        Button2ShortPress = 2,
        Button3ShortPress = 3,
        Button4ShortPress = 4,
        Button5ShortPress = 5,
        Button6ShortPress = 6,
        Button7ShortPress = 7,
        Button8ShortPress = 8,
        Button9ShortPress = 9,
        Button10ShortPress = 10,
        Button11ShortPress = 11,
        Button12ShortPress = 12,
        Button13ShortPress = 13,
        Button14ShortPress = 14,
        Button15ShortPress = 15,
        Button0LongPress = 16,
        Button1LongPress = 17,
        Button2LongPress = 18,
        Button3LongPress = 19,
        Button4LongPress = 20,
        Button5LongPress = 21,
        Button6LongPress = 22,
        Button7LongPress = 23,
        Button8LongPress = 24,
        Button9LongPress = 25,
        Button10LongPress = 26,
        Button11LongPress = 27,
        Button12LongPress = 28,
        Button13LongPress = 29,
        Button14LongPress = 30,
        Button15LongPress = 31,
    }
    
    /// <summary>
    /// Holds the same 32 names at the same numbers as RemoteControlButtonDefaultSet, so a cast
    /// between the two keeps the name for every member. The b plus 16 rule for long presses applies
    /// here too.
    /// </summary>
    public enum RemoteControlButtons : int
    {
        Button0ShortPress = 0,
        Button1ShortPress = 1,
        Button2ShortPress = 2,
        Button3ShortPress = 3,
        Button4ShortPress = 4,
        Button5ShortPress = 5,
        Button6ShortPress = 6,
        Button7ShortPress = 7,
        Button8ShortPress = 8,
        Button9ShortPress = 9,
        Button10ShortPress = 10,
        Button11ShortPress = 11,
        Button12ShortPress = 12,
        Button13ShortPress = 13,
        Button14ShortPress = 14,
        Button15ShortPress = 15,
        Button0LongPress = 16,
        Button1LongPress = 17,
        Button2LongPress = 18,
        Button3LongPress = 19,
        Button4LongPress = 20,
        Button5LongPress = 21,
        Button6LongPress = 22,
        Button7LongPress = 23,
        Button8LongPress = 24,
        Button9LongPress = 25,
        Button10LongPress = 26,
        Button11LongPress = 27,
        Button12LongPress = 28,
        Button13LongPress = 29,
        Button14LongPress = 30,
        Button15LongPress = 31,
    }
    
    public enum RequestProgrammingModeRequestsV1 : int
    {
        Exit = 0,
        Enter = 1,
    }
    
    public enum RequestProgrammingModeReturnCodes : int
    {
        Success = 0,
        AlreadyInUse = 1,
        NotReady = 2,
    }
    
    /// <summary>
    /// Drops NotReady, so a RequestProgrammingModeReturnCodes value of 2 cast to this type has no
    /// name.
    /// </summary>
    public enum RequestProgrammingModeReturnCodesV2 : int
    {
        Success = 0,
        AlreadyInUse = 1,
    }
    
    /// <summary>
    /// AccessPoint1 through AccessPoint7 sit on 0 to 6, one less than the digit in the name, with
    /// CurrentAccessPoint directly after at 7. The default value 0 is therefore AccessPoint1, not
    /// CurrentAccessPoint.
    /// </summary>
    public enum RequestableAccessPoints : int
    {
        AccessPoint1 = 0,
        AccessPoint2 = 1,
        AccessPoint3 = 2,
        AccessPoint4 = 3,
        AccessPoint5 = 4,
        AccessPoint6 = 5,
        AccessPoint7 = 6,
        CurrentAccessPoint = 7,
    }
    
    /// <summary>
    /// WirelessDeviceN is N minus 1 (0 to 9), and WirelessProgrammerN is N plus 9 (10 to 14); for
    /// example, WirelessProgrammer3 is 12. Numbers 15 to 28 are unnamed, and CurrentClient and
    /// WiredProgrammer take 29 and 30.
    /// </summary>
    public enum RequestableConnectedDeviceIds : int
    {
        WirelessDevice1 = 0,
        WirelessDevice2 = 1,
        WirelessDevice3 = 2,
        WirelessDevice4 = 3,
        WirelessDevice5 = 4,
        WirelessDevice6 = 5,
        WirelessDevice7 = 6,
        WirelessDevice8 = 7,
        WirelessDevice9 = 8,
        WirelessDevice10 = 9,
        WirelessProgrammer1 = 10,
        WirelessProgrammer2 = 11,
        WirelessProgrammer3 = 12,
        WirelessProgrammer4 = 13,
        WirelessProgrammer5 = 14,
        CurrentClient = 29,
        WiredProgrammer = 30,
    }
    
    public enum RfFrontEndModes : int
    {
        Normal = 0,
        Bypass = 1,
        Sleep = 2,
        Transmit = 3,
        Receive = 4,
    }
    
    public enum RfMacAddressTypesV1 : int
    {
        Default = 0,
        Recovery = 1,
    }
    
    /// <summary>
    /// With FlagsAttribute, members combine with |, so ForceReset | InhibitScatternet is 513 and
    /// ToString lists both names. Test a flag with (value &amp; flag) != 0 or HasFlag.
    /// HasFlag(None) is true for every value, so test for no flags with value == None.
    /// </summary>
    [System.FlagsAttribute]
    public enum RfSetControlFlagsV1ControlFlags : int
    {
        None = 0,
        ForceReset = 1,
        InhibitWireless = 256,
        InhibitScatternet = 512,
    }
    
    /// <summary>
    /// Keeps only ForceReset at bit 1. A V1 value carrying 256 or 512 still casts here, but
    /// ToString then prints the number because those bits have no name.
    /// </summary>
    [System.FlagsAttribute]
    public enum RfSetControlFlagsV2ControlFlags : int
    {
        None = 0,
        ForceReset = 1,
    }
    
    /// <summary>
    /// ForceReset (1), WriteTxMutesAndClips (2) and InhibitLeAudioBroadcast (1024) are three
    /// distinct bits. StopBroadcasting is the same bit as InhibitLeAudioBroadcast, so setting
    /// either one makes a test for the other succeed.
    /// </summary>
    [System.FlagsAttribute]
    public enum RfSetControlFlagsV2aControlFlags : int
    {
        None = 0,
        ForceReset = 1,
        InhibitLeAudioBroadcast = 1024,

        // Spellings of the communications tasks (111): the broadcast they stop and the mute write they ask for.
        StopBroadcasting = InhibitLeAudioBroadcast,
        WriteTxMutesAndClips = 2,
    }
    
    public enum RfStatsIsoConnectionTypes : int
    {
        CisMaster = 0,
        CisSlave = 1,
        BisBroadcaster = 2,
        BisReceiver = 3,
    }
    
    /// <summary>
    /// Test identifiers run 0 to 10, 12 to 16 and 32 to 34, leaving 11 and 17 to 31 unnamed.
    /// Start2MbpsLeTransmitterTestV2 takes its own number, 15, rather than replacing 6, so both
    /// tests stay selectable.
    /// </summary>
    public enum RfTestIds : int
    {
        RfTestNop = 0,
        StartE2eAdvertisingChannelTest = 1,
        StartE2eDataChannelTest = 2,
        E2eTestStop = 3,
        StartCwSweep = 4,
        StartWirelessRssi = 5,
        Start2MbpsLeTransmitterTest = 6,
        Start2MbpsLeReceiverTest = 7,
        Start2MbpsModulatedTransmitSweep = 8,
        MfiTest = 9,
        RetrieveRfTestResults = 10,
        Phy2MbpsEnable = 12,
        StartSingleChannelRssiTest = 13,
        StartCwTransmitTest = 14,
        Start2MbpsLeTransmitterTestV2 = 15,
        StartWirelessConnectionRssiValues = 16,
        StartCrystalTrim = 32,
        SetFrontEndMode = 33,
        StartLeAdvertisementOverrideTest = 34,
    }
    
    /// <summary>
    /// Packet types fill 0 to 7 with no gap, so any value from 0 to 7 has a name. Names are used as
    /// they stand.
    /// </summary>
    public enum RfTestPacketTypes : int
    {
        Prbs9 = 0,
        e11110000 = 1,
        e10101010 = 2,
        Prbs15 = 3,
        e11111111 = 4,
        e00000000 = 5,
        e00001111 = 6,
        e01010101 = 7,
    }
    
    public enum RicSensorCommands : int
    {
        Start = 0,
        Stop = 1,
    }
    
    public enum RicSensorModes : int
    {
        OnDemand = 0,
        Continuous = 1,
    }
    
    public enum RicSensorStatuses : int
    {
        Success = 0,
        Error = 1,
    }
    
    /// <summary>
    /// The three sensor types take 0 to 2. As with the command, mode and status types above, 0 is
    /// the first listed member and is also the default value.
    /// </summary>
    public enum RicSensorTypes : int
    {
        HeartRate = 0,
        SpO2 = 1,
        Temperature = 2,
    }
    
    /// <summary>
    /// InhibitKeywordCheck is bit 2 here but bit 512 in the V1a type, where bit 1 is ForcePolling.
    /// Converting from V1 to V1a must therefore map by name. A numeric cast turns 2 into an unnamed
    /// bit.
    /// </summary>
    [System.FlagsAttribute]
    public enum RicSetControlFlagsV1ControlFlags : int
    {
        None = 0,
        InhibitKeywordCheck = 2,
    }
    
    [System.FlagsAttribute]
    public enum RicSetControlFlagsV1aControlFlags : int
    {
        None = 0,
        ForcePolling = 1,
        InhibitKeywordCheck = 512,
    }
    
    public enum SamplingTypes : int
    {
        PeriodicFrequency = 0,
        PeriodicPeriod = 1,
        Aperiodic = 2,
    }
    
    public enum SecondaryLedTypes : int
    {
        None = 0,
        Green = 1,
        Red = 2,
        Blinky = 3,
    }
    
    /// <summary>
    /// Grades rise with the number from Bad (1) to Good (3), with Unknown at 0 below all of them,
    /// so a numeric comparison such as grade &gt;= Okay excludes Unknown and Bad.
    /// </summary>
    public enum SelfCheckGradeDefaultSet : int
    {
        Unknown = 0,
        Bad = 1,
        Okay = 2,
        Good = 3,
    }
    
    /// <summary>
    /// None at 0 is the default. DfuScript (240) and I2cAck (255) sit at the top of the byte range,
    /// well away from the services at 1 to 8.
    /// </summary>
    public enum ServiceIds : int
    {
        None = 0,
        Supervisor = 1,
        Programming = 2,
        RealTime = 3,
        LegacySsi = 5,
        EventNotification = 6,
        Multimodal = 7,
        Isochronous = 8,
        DfuScript = 240,
        I2cAck = 255,
    }
    
    public enum ServiceUnavailableReasons : int
    {
        Unspecified = 0,
        ManagedSingleClient = 1,
        InsufficientResources = 2,
        SuperLocked = 3,
    }
    
    /// <summary>
    /// This type has no member at 0, so default(SetBootPartitionV1) is an unnamed value and
    /// Enum.IsDefined returns false for it. Partition1 and Partition2 share 1 and 2 with
    /// RebootPartitionsV1, but 0 there means CurrentBoot.
    /// </summary>
    public enum SetBootPartitionV1 : int
    {
        Partition1 = 1,
        Partition2 = 2,
        Inactive = 3,
        Active = 4,

        // The spellings the DFU rollback helper (086) uses for these partitions.
        FirstPartition = Partition1,
        SecondPartition = Partition2,
    }
    
    /// <summary>
    /// Reinit, Reboot and Reset share 0 to 2 with StartupReasons, but the two types diverge from 3
    /// on (PowerOff here, ExitStandby there). A numeric cast between them is only meaningful for 0
    /// to 2.
    /// </summary>
    public enum ShutdownReasons : int
    {
        Reinit = 0,
        Reboot = 1,
        Reset = 2,
        PowerOff = 3,
        ShutDown = 4,
        LowPower = 5,
        Dock = 6,
        ShipMode = 7,
        AutoSleep = 8,
        VeryLowBattery = 9,
    }
    
    /// <summary>
    /// NotLyingDown is 5 here but 4 in SleepStages, so the same name must be matched per type and
    /// not by number. NoChange is 0 in both.
    /// </summary>
    public enum SleepPostures : int
    {
        NoChange = 0,
        Unknown = 1,
        Back = 2,
        Right = 3,
        Left = 4,
        NotLyingDown = 5,
    }
    
    public enum SleepStages : int
    {
        NoChange = 0,
        Awake = 1,
        LightSleep = 2,
        DeepSleep = 3,
        NotLyingDown = 4,
        ExitDueToActivity = 5,
    }
    
    public enum SmartRemindersGroupEventCode : byte
    {
        Invalid = 0,
        StatusChanged = 1,
        ControlsChanged = 2,
    }
    
    public enum SoundLevelMeterTimeSelectDefaultSet : int
    {
        Slow = 0,
        Fast = 1,
        Peak = 2,
    }
    
    public enum SoundLevelMeterWeightingDefaultSet : int
    {
        A = 0,
        C = 1,
        Z = 2,
    }
    
    public enum SppSwitchModeDefaultSet : int
    {
        Invalid = 0,
        SpatialOmni = 1,
        Directional = 2,
    }
    
    [System.FlagsAttribute]
    public enum SrSetControlFlagsV1ControlFlags : int
    {
        None = 0,
        InhibitSmartReminders = 1,
    }
    
    public enum StartupReasons : int
    {
        Reinit = 0,
        Reboot = 1,
        Reset = 2,
        ExitStandby = 3,
        UnexpectedReset = 4,
        Exception = 5,
        ColdBoot = 6,
        FastReinit = 7,
        AutoWake = 8,
        UnexpectedUndock = 9,
        Unknown = 10,
    }
    
    /// <summary>
    /// Holds the same sixteen names and numbers, 0 to 15, as StreamTypes, so a cast between the two
    /// keeps every name.
    /// </summary>
    public enum StreamTypeDefaultSet : int
    {
        None = 0,
        NullStreamer = 1,
        Lea = 2,
        Accessory = 3,
        E2ePhoneMaster = 4,
        E2ePhoneSlave = 5,
        WiCrosMaster = 6,
        WiCrosSlave = 7,
        BnrMaster = 8,
        BnrSlave = 9,
        TestStreamMaster = 10,
        TestStreamSlave = 11,
        Asha = 12,
        Gass = 13,
        MicUpstream = 14,
        Iso = 15,
    }
    
    public enum StreamTypes : int
    {
        None = 0,
        NullStreamer = 1,
        Lea = 2,
        Accessory = 3,
        E2ePhoneMaster = 4,
        E2ePhoneSlave = 5,
        WiCrosMaster = 6,
        WiCrosSlave = 7,
        BnrMaster = 8,
        BnrSlave = 9,
        TestStreamMaster = 10,
        TestStreamSlave = 11,
        Asha = 12,
        Gass = 13,
        MicUpstream = 14,
        Iso = 15,
    }
    
    /// <summary>
    /// Compared with StreamTypes, Accessory (3), Gass (13) and Iso (15) are gone, and LeAudio is
    /// added at 16. A StreamTypes value of 3, 13 or 15 cast here is unnamed.
    /// </summary>
    public enum StreamTypesV2 : int
    {
        None = 0,
        NullStreamer = 1,
        Lea = 2,
        E2ePhoneMaster = 4,
        E2ePhoneSlave = 5,
        WiCrosMaster = 6,
        WiCrosSlave = 7,
        BnrMaster = 8,
        BnrSlave = 9,
        TestStreamMaster = 10,
        TestStreamSlave = 11,
        Asha = 12,
        MicUpstream = 14,
        LeAudio = 16,

        // 065: the audio streaming demo's spellings (STOP: no stream)
        STOP = None,
        ASHA_AUDIO = Asha,
        LEA_AUDIO = Lea,
        /// <summary>
        /// LEA_AUDIO and LE_AUDIO alias different members, 2 and 16, so the two spellings are not
        /// interchangeable despite the similar names.
        /// </summary>
        LE_AUDIO = LeAudio,
    }
    
    /// <summary>
    /// Group identifiers leave 3 and 16 unnamed and end with All at 255. System is 4 here but 0 in
    /// SubsystemIdsV1, and the numbering differs throughout, so a cast between the two types
    /// misnames groups.
    /// </summary>
    public enum SubscribeEventGroupIds : int
    {
        Device = 0,
        AFS = 1,
        LPI = 2,
        System = 4,
        Audio = 5,
        UI = 6,
        RF = 7,
        NFMI = 8,
        IMU = 9,
        RIC = 10,
        Debug = 11,
        EmergencyManagement = 12,
        ENS = 13,
        DFU = 14,
        Multimodal = 15,
        SmartReminders = 17,
        All = 255,
    }
    
    /// <summary>
    /// Subsystems take 0 to 11 and 13, leaving 12 unnamed.
    /// </summary>
    public enum SubsystemIdsV1 : int
    {
        System = 0,
        Audio = 1,
        Ui = 2,
        Rf = 3,
        Nfmi = 4,
        Imu = 5,
        Ric = 6,
        Debug = 7,
        Em = 8,
        Ens = 9,
        Dfu = 10,
        Mm = 11,
        Sr = 13,
    }
    
    public enum SwitchResistorDefaultSet : int
    {
        e200K = 0,
        e10M = 1,
    }
    
    public enum SysErrorCodes : int
    {
        Success = 0,
        InvalidLength = 1,
        InvalidFieldValue = 2,
        InvalidSystemConfiguration = 3,
    }
    
    public enum SysI2cReturnCodes : int
    {
        Success = 0,
        InvalidSubsystem = 1,
        InvalidRequestLength = 2,
        I2cError = 3,
    }
    
    /// <summary>
    /// Repeats the I2C return codes at 0 to 2, names 3 for this bus's own error, and adds
    /// InvalidDevice at 4, which has no I2C counterpart.
    /// </summary>
    public enum SysI3cReturnCodes : int
    {
        Success = 0,
        InvalidSubsystem = 1,
        InvalidRequestLength = 2,
        I3cError = 3,
        InvalidDevice = 4,
    }
    
    /// <summary>
    /// Seven single-bit flags from 1 to 64 that combine freely, so Dfu | Reboot is 20 and the
    /// largest combination is 127. None, at 0, means no flag is set.
    /// </summary>
    [System.FlagsAttribute]
    public enum SysRebootV1BootType : int
    {
        None = 0,
        Reinit = 1,
        Safe = 2,
        Dfu = 4,
        Fast = 8,
        Reboot = 16,
        Rollback = 32,
        Test = 64,
    }
    
    [System.FlagsAttribute]
    public enum SysSetControlFlagsV1ControlFlags : int
    {
        None = 0,
        InhibitNvmUpdate = 1,
    }
    
    /// <summary>
    /// InhibitNvmUpdate keeps bit 1 from V1 and InhibitNvmHealthCheck adds bit 2, so any V1 value
    /// casts here unchanged.
    /// </summary>
    [System.FlagsAttribute]
    public enum SysSetControlFlagsV1aControlFlags : int
    {
        None = 0,
        InhibitNvmUpdate = 1,
        InhibitNvmHealthCheck = 2,
    }
    
    /// <summary>
    /// The same two names move to 256 and 512, and bit 1 now means
    /// ForceLowBatteryStreamingThreshold. A V1a value of 1 cast here would therefore request that
    /// instead of inhibiting NVM updates, so conversions must go by name.
    /// </summary>
    [System.FlagsAttribute]
    public enum SysSetControlFlagsV1bControlFlags : int
    {
        None = 0,
        ForceLowBatteryStreamingThreshold = 1,
        InhibitNvmUpdate = 256,
        InhibitNvmHealthCheck = 512,
    }
    
    /// <summary>
    /// Bits 2 and 4 are unused. FastPdl | FastBatteryUsage is 33.
    /// </summary>
    [System.FlagsAttribute]
    public enum SysSetTestModeV1Flags : int
    {
        None = 0,
        FastPdl = 1,
        TriggerFall = 8,
        EnableMultimodalTestModality = 16,
        FastBatteryUsage = 32,
    }
    
    /// <summary>
    /// Keeps every V1 bit at its place and adds FastDdl at 64, so a V1 value casts here with the
    /// same meaning.
    /// </summary>
    [System.FlagsAttribute]
    public enum SysSetTestModeV1aFlags : int
    {
        None = 0,
        FastPdl = 1,
        TriggerFall = 8,
        EnableMultimodalTestModality = 16,
        FastBatteryUsage = 32,
        FastDdl = 64,
    }
    
    /// <summary>
    /// Adds FastNewBattery at 128 on top of the V1a bits, again without moving any, so V1 and V1a
    /// values cast here unchanged.
    /// </summary>
    [System.FlagsAttribute]
    public enum SysSetTestModeV1bFlags : int
    {
        None = 0,
        FastPdl = 1,
        TriggerFall = 8,
        EnableMultimodalTestModality = 16,
        FastBatteryUsage = 32,
        FastDdl = 64,
        FastNewBattery = 128,
    }
    
    /// <summary>
    /// The names step by 0.64 MHz per value, so member n, for n from 1 to 99, names 0.64 × (n + 1)
    /// MHz. For example, 24 gives 0.64 × 25 = 16.00, which is e16MHz00. Unused at 0 and Undefined
    /// at 255 fall outside this rule.
    /// </summary>
    public enum SystemClockIdDefaultSet : int
    {
        Unused = 0,
        e1MHz28 = 1,
        e1MHz92 = 2,
        e2MHz56 = 3,
        e3MHz20 = 4,
        e3MHz84 = 5,
        e4MHz48 = 6,
        e5MHz12 = 7,
        e5MHz76 = 8,
        e6MHz40 = 9,
        e7MHz04 = 10,
        e7MHz68 = 11,
        e8MHz32 = 12,
        e8MHz96 = 13,
        e9MHz60 = 14,
        e10MHz24 = 15,
        e10MHz88 = 16,
        e11MHz52 = 17,
        e12MHz16 = 18,
        e12MHz80 = 19,
        e13MHz44 = 20,
        e14MHz08 = 21,
        e14MHz72 = 22,
        e15MHz36 = 23,
        e16MHz00 = 24,
        e16MHz64 = 25,
        e17MHz28 = 26,
        e17MHz92 = 27,
        e18MHz56 = 28,
        e19MHz20 = 29,
        e19MHz84 = 30,
        e20MHz48 = 31,
        e21MHz12 = 32,
        e21MHz76 = 33,
        e22MHz40 = 34,
        e23MHz04 = 35,
        e23MHz68 = 36,
        e24MHz32 = 37,
        e24MHz96 = 38,
        e25MHz60 = 39,
        e26MHz24 = 40,
        e26MHz88 = 41,
        e27MHz52 = 42,
        e28MHz16 = 43,
        e28MHz80 = 44,
        e29MHz44 = 45,
        e30MHz08 = 46,
        e30MHz72 = 47,
        e31MHz36 = 48,
        e32MHz00 = 49,
        e32MHz64 = 50,
        e33MHz28 = 51,
        e33MHz92 = 52,
        e34MHz56 = 53,
        e35MHz20 = 54,
        e35MHz84 = 55,
        e36MHz48 = 56,
        e37MHz12 = 57,
        e37MHz76 = 58,
        e38MHz40 = 59,
        e39MHz04 = 60,
        e39MHz68 = 61,
        e40MHz32 = 62,
        e40MHz96 = 63,
        e41MHz60 = 64,
        e42MHz24 = 65,
        e42MHz88 = 66,
        e43MHz52 = 67,
        e44MHz16 = 68,
        e44MHz80 = 69,
        e45MHz44 = 70,
        e46MHz08 = 71,
        e46MHz72 = 72,
        e47MHz36 = 73,
        e48MHz00 = 74,
        e48MHz64 = 75,
        e49MHz28 = 76,
        e49MHz92 = 77,
        e50MHz56 = 78,
        e51MHz20 = 79,
        e51MHz84 = 80,
        e52MHz48 = 81,
        e53MHz12 = 82,
        e53MHz76 = 83,
        e54MHz40 = 84,
        e55MHz04 = 85,
        e55MHz68 = 86,
        e56MHz32 = 87,
        e56MHz96 = 88,
        e57MHz60 = 89,
        e58MHz24 = 90,
        e58MHz88 = 91,
        e59MHz52 = 92,
        e60MHz16 = 93,
        e60MHz80 = 94,
        e61MHz44 = 95,
        e62MHz08 = 96,
        e62MHz72 = 97,
        e63MHz36 = 98,
        e64MHz00 = 99,
        Undefined = 255,
    }
    
    public enum SystemEventGroups : int
    {
        Unspecified = 0,
        Nvm = 1,
    }
    
    public enum SystemEventNvmCodes : int
    {
        Unspecified = 0,
        BadPageReplaced = 1,
        DeviceEccFailed = 2,
        DeviceEraseFailed = 3,
        DeviceProgramFailed = 4,
        ReadbackFailed = 5,
        WriteCommitTimeout = 6,
        WriteFailed = 7,
        DeviceUnresponsive = 8,
    }
    
    /// <summary>
    /// Byte-backed, with 3 unnamed between ControlsChanged and BatteryStatusChanged.
    /// </summary>
    public enum SystemGroupEventCode : byte
    {
        Invalid = 0,
        StatusChanged = 1,
        ControlsChanged = 2,
        BatteryStatusChanged = 4,
        WiCrosTxBatteryStatusChanged = 5,
    }
    
    /// <summary>
    /// Identifiers fall in numeric bands: wear-level failure modes at 8 to 12, wear-level scenarios
    /// at 16 to 23, page-map failure modes at 72 to 74, and page-map scenarios at 80 and 81.
    /// Numbers between the bands are unnamed.
    /// </summary>
    public enum SystemTestIds : int
    {
        None = 0,
        StartWearLevelTestMode = 1,
        SetWearLevelFailureModeNone = 8,
        SetWearLevelFailureModeAbort = 9,
        SetWearLevelFailureModeCorrupt = 10,
        SetWearLevelFailureModeCorruptPayload = 11,
        SetWearLevelFailureModeCorruptHeader = 12,
        SetWearLevelFailureScenarioNone = 16,
        SetWearLevelFailureScenarioNewPageProgram = 17,
        SetWearLevelFailureScenarioPageRelocate = 18,
        SetWearLevelFailureScenarioPageReprogram = 19,
        SetWearLevelFailureScenarioPageUpdate = 20,
        SetWearLevelFailureScenarioPageVacate = 21,
        SetWearLevelFailureScenarioRandomPageErase = 22,
        SetWearLevelFailureScenarioPreparedPageErase = 23,
        SetPageMapFailureModeNone = 72,
        SetPageMapFailureModeAbort = 73,
        SetPageMapFailureModeBadPage = 74,
        SetPageMapFailureScenarioNone = 80,
        SetPageMapFailureScenarioPageWrite = 81,
    }
    
    public enum TerminationCurrentDefaultSet : int
    {
        e5Percent = 0,
        e7Percent5 = 1,
        e10Percent = 2,
        e15Percent = 3,
    }
    
    public enum TimestampReasons : int
    {
        SysSetDateTime = 0,
        UnexpectedBleRadioReboot = 1,
    }
    
    /// <summary>
    /// Digit d is value d plus 2, so e7 is 9, with Disabled at 0 and Star at 1. Names are used as
    /// they stand.
    /// </summary>
    public enum TouchToneKeyDefaultSet : int
    {
        Disabled = 0,
        Star = 1,
        e0 = 2,
        e1 = 3,
        e2 = 4,
        e3 = 5,
        e4 = 6,
        e5 = 7,
        e6 = 8,
        e7 = 9,
        e8 = 10,
        e9 = 11,
    }
    
    /// <summary>
    /// Value n names minus 10 plus 2n dBm, so 5 is TransmitPower0dbm and 7, the highest, is
    /// TransmitPower4dbm.
    /// </summary>
    public enum TransmitPowerDefaultSet : int
    {
        TransmitPowerMinus10dbm = 0,
        TransmitPowerMinus8dbm = 1,
        TransmitPowerMinus6dbm = 2,
        TransmitPowerMinus4dbm = 3,
        TransmitPowerMinus2dbm = 4,
        TransmitPower0dbm = 5,
        TransmitPower2dbm = 6,
        TransmitPower4dbm = 7,
    }
    
    /// <summary>
    /// Byte-backed. The numbers 3, 6, 7 and 10 have no member.
    /// </summary>
    public enum UIGroupEventCode : byte
    {
        Invalid = 0,
        StatusChanged = 1,
        ControlsChanged = 2,
        FeatureCompleted = 4,
        IndicatorCompleted = 5,
        LocalUiEvent = 8,
        ControlStateChanged = 9,
        PvaRequestTriggered = 11,
    }

    public enum UiControlObjectIdDefaultSet : int
    {
        MemoryControl = 0,
        MicrophoneVolume = 1,
        TinnitusVolume = 2,
        AccessoryStreamingVolume = 4,
        Balance = 5,
        StreamingControl = 6,
        PowerControl = 7,
        SelfCheckControl = 8,
        PvaControl = 9,
        GassVolume = 10,
        AdaptiveTuningControl = 11,
        EqualizerBassControl = 12,
        EqualizerMiddleControl = 13,
        EqualizerTrebleControl = 14,
        AshaStreamingVolume = 15,
        LeaStreamingVolume = 16,
        NoiseReductionControl = 17,
        WindReductionControl = 18,
        StreamingEqualizerBassControl = 19,
        StreamingEqualizerMiddleControl = 20,
        StreamingEqualizerTrebleControl = 21,
        IsoStreamingVolume = 22,
    }
    
    /// <summary>
    /// Keeps every number of UiControlObjectIdDefaultSet and adds LeAudioStreamingVolume (23) and
    /// Streaming2Control (24), so a DefaultSet value casts here with its name intact. In both
    /// types, 3 is unnamed.
    /// </summary>
    public enum UiControlObjectIds : int
    {
        MemoryControl = 0,
        MicrophoneVolume = 1,
        TinnitusVolume = 2,
        AccessoryStreamingVolume = 4,
        Balance = 5,
        StreamingControl = 6,
        PowerControl = 7,
        SelfCheckControl = 8,
        PvaControl = 9,
        GassVolume = 10,
        AdaptiveTuningControl = 11,
        EqualizerBassControl = 12,
        EqualizerMiddleControl = 13,
        EqualizerTrebleControl = 14,
        AshaStreamingVolume = 15,
        LeaStreamingVolume = 16,
        NoiseReductionControl = 17,
        WindReductionControl = 18,
        StreamingEqualizerBassControl = 19,
        StreamingEqualizerMiddleControl = 20,
        StreamingEqualizerTrebleControl = 21,
        IsoStreamingVolume = 22,
        LeAudioStreamingVolume = 23,
        Streaming2Control = 24,
    }
    
    /// <summary>
    /// NoError shares 0 with Success, so ToString of 0 may return either name. Compare values
    /// rather than strings.
    /// </summary>
    public enum UiErrorCodes : int
    {
        Success = 0,
        InvalidFeatureId = 1,
        InvalidIndicatorId = 2,

        // The spelling of the communications tasks (111).
        NoError = Success,
    }
    
    public enum UiEventReturnCodes : int
    {
        Success = 0,
        InsufficientResources = 1,
    }
    
    /// <summary>
    /// Bit 8 is unused here and in V1a, and the two types have the same bits at the same places, so
    /// values cast between them unchanged.
    /// </summary>
    [System.FlagsAttribute]
    public enum UiExecFeatureV1Flags : int
    {
        None = 0,
        InhibitIndicator = 1,
        InhibitLocal = 2,
        InhibitE2e = 4,
        InhibitDefault = 16,
        ForceDefault = 32,
    }
    
    [System.FlagsAttribute]
    public enum UiExecFeatureV1aFlags : int
    {
        None = 0,
        InhibitIndicator = 1,
        InhibitLocal = 2,
        InhibitE2e = 4,
        InhibitDefault = 16,
        ForceDefault = 32,
    }
    
    [System.FlagsAttribute]
    public enum UiExecFeatureV2Flags : int
    {
        None = 0,
        InhibitIndicator = 1,
        InhibitLocal = 2,
        InhibitE2e = 4,
        InhibitDefault = 16,
        ForceDefault = 32,

        // Flags of a later protocol that the feedback canceller (022) and the self check (054) pass.
        MemoryChange = 0x8,
        AppletOpAcknowledge = 0x40,
        Compress = 0x80,
        RequestAllStatusChanges = 0x100,
        RequestFeatureComplete = 0x200,

        // Flags of a later protocol that the communications tasks (111) pass, the store-to-memory spellings as one flag.
        Store = 0x400,
        /// <summary>
        /// Store, WriteToNv and SaveStateFlag are one bit, 0x400, so OR-ing any of them together
        /// still gives 0x400, and HasFlag for one succeeds whenever another was set.
        /// </summary>
        WriteToNv = Store,
        SaveStateFlag = Store,
        Execute = 0x800,
        Immediate = 0x1000,
        AbsoluteVolumeForceApply = 0x2000,
        RetrieveCurrentState = 0x4000,
        ApplyDevice = 0x8000,
        ChannelLeft = 0x10000,
        AlwaysSchedule = 0x20000,
        OptionalChecksrEnabling = 0x40000,
        GenerateTfi = 0x80000,
        TfiPersistent = 0x100000,
        CommitChanges = 0x200000,
        IsSoundSubjectVolumeMute = 0x400000,
        // 096 HearingAidTest: the offline mode's permanent live state
        PermanentLive = 0x800000,
    }
    
    /// <summary>
    /// Uses the same three low bits, with the same names, as the UiExecFeature flag types, but has
    /// none of their Default bits. Only values 0 to 7 are fully named.
    /// </summary>
    [System.FlagsAttribute]
    public enum UiPostEventV1Flags : int
    {
        None = 0,
        InhibitIndicator = 1,
        InhibitLocal = 2,
        InhibitE2e = 4,
    }
    
    [System.FlagsAttribute]
    public enum UiSetControlFlagsV1ControlFlags : int
    {
        None = 0,
        ForceVolumeReset = 1,
        InhibitUi = 256,
    }
    
    /// <summary>
    /// Keeps ForceVolumeReset (1) and InhibitUi (256) from V1 and adds ForceUserControlDemo at 2,
    /// so any V1 value casts here unchanged.
    /// </summary>
    [System.FlagsAttribute]
    public enum UiSetControlFlagsV1aControlFlags : int
    {
        None = 0,
        ForceVolumeReset = 1,
        ForceUserControlDemo = 2,
        InhibitUi = 256,

        // Spellings of the user-control demo task (111): the demo mode it enters and the resume it clears.
        FifoMode = ForceUserControlDemo,
        /// <summary>
        /// Bit 4 exists only in this type. The V1b type has no member there, so a V1a value
        /// carrying it casts into V1b as an unnamed bit.
        /// </summary>
        WirelessControlSelectResume = 4,
    }
    
    /// <summary>
    /// Shares bits 1, 2 and 256 with V1a and adds InhibitUiAdaptiveTuningAuto at 512.
    /// </summary>
    [System.FlagsAttribute]
    public enum UiSetControlFlagsV1bControlFlags : int
    {
        None = 0,
        ForceVolumeReset = 1,
        ForceUserControlDemo = 2,
        InhibitUi = 256,
        InhibitUiAdaptiveTuningAuto = 512,
    }
    
    /// <summary>
    /// Features fill 0 to 9 with no gap, with None at 0 as the default value.
    /// </summary>
    public enum VisibleIndicatorFeatures : int
    {
        None = 0,
        PowerOff = 1,
        FindMyHearingAid = 2,
        DfuSuccess = 3,
        BleBondSuccess = 4,
        PowerOn = 5,
        ChargingActive = 6,
        ChargingCompleted = 7,
        ChargingFault = 8,
        DockSuccess = 9,
    }
}
