/*
 * Device-level identifiers and codes: memory copy targets, connected-device slots, Amux channels,
 * battery log record kinds, return codes, and application types, the last given by two identical
 * enums.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// No member is 0, so default(CopyMemoryTargetIdsV1) names no target; values also skip 0x5 and
    /// 0x7.
    /// </summary>
    public enum CopyMemoryTargetIdsV1 : int
    {
        EzairoEeprom = 0x3,
        EzairoFlash = 0x4,
        BleNvm = 0x6,
        NfmiNvm = 0x8,
    }

    public enum ConnectedDeviceIds : int
    {
        /// <summary>
        /// Slot names count from 1 but values from 0, so WirelessDevice1 is 0x0 and
        /// WirelessProgrammer1 follows at 0xA. Values 0xF to 0x1B have no name.
        /// </summary>
        WirelessDevice1 = 0x0,
        WirelessDevice2 = 0x1,
        WirelessDevice3 = 0x2,
        WirelessDevice4 = 0x3,
        WirelessDevice5 = 0x4,
        WirelessDevice6 = 0x5,
        WirelessDevice7 = 0x6,
        WirelessDevice8 = 0x7,
        WirelessDevice9 = 0x8,
        WirelessDevice10 = 0x9,
        WirelessProgrammer1 = 0xA,
        WirelessProgrammer2 = 0xB,
        WirelessProgrammer3 = 0xC,
        WirelessProgrammer4 = 0xD,
        WirelessProgrammer5 = 0xE,
        DfuScriptInterface = 0x1C,
        WiredProgrammer = 0x1E,
        None = 0x1F,
    }

    public enum AmuxChannels : int
    {
        ChargeInVoltage = 0x0,
        BatteryVoltage = 0x1,
        BatteryChargeCurrent = 0x2,
        BatteryDischargeCurrent = 0x3,
        AnalogGroundVoltage = 0x4,
        SystemVoltage = 0x5,
        BatteryDischargeCurrentNull = 0x6,
        ThermistorVoltage = 0x7,
        ThermistorBiasVoltage = 0x8,
    }

    public enum BatteryLogRecordTypes : int
    {
        Periodic = 0x0,
        Startup = 0x1,
        Shutdown = 0x2,
        Timestamp = 0x3,
    }

    public enum DevReturnCodes : int
    {
        /// <summary>
        /// Success is 0, so an unset DevReturnCodes field reads as Success.
        /// </summary>
        Success = 0x0,
        Failed = 0x1,
        NotReady = 0x2,
        UnrecognizedId = 0x3,
        OutOfRange = 0x4,
    }

    public enum ApplicationTypeDefaultSet : int
    {
        Undefined = 0x0,
        HearingAid = 0x1,
        StandAlone = 0x2,
        Manufacturing = 0x3,
    }

    public enum ApplicationTypes : int
    {
        Undefined = 0x0,
        HearingAid = 0x1,
        StandAlone = 0x2,
        Manufacturing = 0x3,
    }
}
