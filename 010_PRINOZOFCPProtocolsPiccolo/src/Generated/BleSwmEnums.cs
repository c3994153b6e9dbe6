namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Task identifiers and pin-function choices for the BLE side, each numbered densely from zero,
    /// which is also each enum's default.
    /// </summary>
    public enum BleTaskIds : int
    {
        Idle = 0x0,
        Main = 0x1,
        JobQExecutionTask = 0x2,
        JobQAssistantTask = 0x3,
        HostStackDispatch = 0x4,
        HostStackReceive = 0x5,
        TmrSvc = 0x6,
    }

    public enum BleSwmPinFunctionDefaultSet : int
    {
        NoConnection = 0x0,
        AudioSyncOutput = 0x1,
        CalibrationClockOutput = 0x2,
        ExtPaEn = 0x3,
        ExtLnaEn = 0x4,
        I2cScl = 0x5,
        I2cSda = 0x6,
        HardFaultUartTxd = 0x7,
        RfMacTimings = 0x8,
        Led1 = 0x9,
        Led2 = 0xA,
        /// <summary>
        /// Debug1 to Debug8 run consecutively, so DebugN equals 0xA + N; Debug8 is 0xA + 8 = 0x12.
        /// </summary>
        Debug1 = 0xB,
        Debug2 = 0xC,
        Debug3 = 0xD,
        Debug4 = 0xE,
        Debug5 = 0xF,
        Debug6 = 0x10,
        Debug7 = 0x11,
        Debug8 = 0x12,
    }
}
