/*
 * Numbers event queues contiguously from 1 to 37, with 0 marking an unused slot; there are no
 * gaps, so every value in that range has a name.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum EventQueueIdDefaultSet
    {
        /// <summary>
        /// Being 0, this is the enum's default, so a field that has not been assigned reads as
        /// Unused.
        /// </summary>
        Unused = 0,
        Apm = 1,
        BleRadio = 2,
        Icc = 3,
        Imu = 4,
        Ipc = 5,
        NfmiRadio = 6,
        NvmIf = 7,
        Pam = 8,
        PdlCentral = 9,
        Piccolo = 10,
        PiccoloEns = 11,
        Pti = 12,
        Ric = 13,
        StreamingManager = 14,
        SystemControl = 15,
        UiCentral = 16,
        LocalUi = 17,
        Blinky = 18,
        WiCros = 19,
        VUart = 20,
        Afs = 21,
        EmergencyManagement = 22,
        DfuAgent = 23,
        E2eSigProc = 24,
        Multimodal = 25,
        PiccoloMms = 26,
        SensorDataStreaming = 27,
        RespiratoryRate = 28,
        Ddl = 29,
        Sociability = 30,
        SmartReminders = 31,
        Led = 32,
        LoadableDnn = 33,
        SystemPower = 34,
        ProximitySensor = 35,
        SleepMonitor = 36,
        DnnManager = 37,
    }
}
