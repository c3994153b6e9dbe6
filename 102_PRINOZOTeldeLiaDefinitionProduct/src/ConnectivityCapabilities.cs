using System;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    [Flags]
    public enum ConnectivityCapabilities
    {
        /// <summary>
        /// Obsolete with error set to true, so any code naming this member fails to compile; it
        /// aliases WiredProgramming and adds no bit of its own.
        /// </summary>
        [Obsolete("This is too vague.  It has been replaced by additional choices in this enum.  Use the value(s) that exactly matches your intention.", true)]
        Wired = WiredProgramming, //don't ever want to use

        WiredProgramming = 0b00000001,

        [Obsolete("PRINOZO no longer supports 900 Mhz HearingAidConfigurations.", true)]
        Starcom = 0b00000010,

        [Obsolete("This is too vague.  It has been replaced by additional choices in this enum.  Use the value(s) that exactly matches your intention.", true)]
        Bluetooth = 0b00000100,

        /// <summary>
        /// Shares bit 0b00001000 with EarToEarAudioStreaming, so old stored values still read as
        /// the new name.
        /// </summary>
        [Obsolete("This has been renamed to EarToEarAudioStreaming.", true)]
        Nfmi = 0b00001000,

        EarToEarAudioStreaming = 0b00001000,

        /// <summary>
        /// Each remaining member is one bit; a device's abilities are the bitwise or of these, and
        /// None is never declared, so zero means no capability.
        /// </summary>
        EarToEarControl = 0b00010000,

        BluetoothProgrammingFromPC = 0b00100000,

        BluetoothProgrammingFromMobile = 0b01000000,

        BluetoothAccessories = 0b10000000,

        // Capabilities the feature factories check; no product record sets them yet.
        LESari = 0b1_00000000,
        OtherSidesD3 = 0b10_00000000,
        OtherSidesD3LE = 0b100_00000000,
        RemoteFeatureSupport = 0b1000_00000000,
        ZenrovioAssist = 0b10000_00000000,
        ABPlusConnectivity = 0b100000_00000000,
        DisableProgramKeyCycling = 0b1000000_00000000,
        ClassicA2DP = 0b10000000_00000000,
        CommunicationE2E = 0b1_00000000_00000000,
        ReceiverMirroring = 0b10_00000000_00000000,

        // Capabilities the indicators, fitting services, preset movement and communications (039, 054, 004, 111) test; no
        // product record of this source sets them. BluetoothLe, SupportedNfmiE2e
        // and WirelessHearingAidToHearingAidPairing are read as the phone link, ear-to-ear streaming and ear-to-ear communication.
        BluetoothLe = BluetoothProgrammingFromMobile,
        SupportedNfmiE2e = EarToEarAudioStreaming,
        WirelessHearingAidToHearingAidPairing = CommunicationE2E,
        MasterSlaveSupported = 0x40000,
        CanControlSlave = 0x80000,
        ZenrovioBluetooth = 0x100000,
        MagicKey = 0x200000,
        ProprietaryAudioStreaming = 0x400000,
        Privacy = 0x800000,
        TapExtensionSupport = 0x1000000,
        LegacyNfmiE2e = 0x2000000,
        GoogleFastPair = 0x4000000,
        BleAndE2e = 0x8000000,
        E2eOnly = 0x10000000,
        ArcIn = 0x20000000,
        StreamIn = 0x40000000,
        StreamIn20 = unchecked((int)0x80000000),

        // 065: BLE as the other parts read the earlier BLE flags; DACLE read as the LE flag (no bit is free)
        BLE = BluetoothProgrammingFromMobile,
        DACLE = LESari,

        // 097: the wired-programming capability under the product selection's name (no bit is free)
        SignatureWired = WiredProgramming,

        // 105 SimulateProducts: no bit is free: MFi read as the maker's Bluetooth flag; FMLA takes none (never set)
        MFi = ZenrovioBluetooth,
        FMLA = 0,

        // 042 (Commands): an instrument that can be fitted through the cloud, read as the remote-feature capability
        SupportsCloud = RemoteFeatureSupport,
        // 096 DataLogging/DeviceUpdate: no bit is free: two-way communication and the FCC ID/IC reference read as programming from the PC, one-way as stream in
        TwoWayCommunication = BluetoothProgrammingFromPC,
        OneWayCommunication = StreamIn,
        FccIDICReference = BluetoothProgrammingFromPC,

        // 117: a CROS transmitter that streams its audio to the other ear, read as the ear-to-ear streaming flag (no bit is free)
        HearingSightCrosIpAddress = EarToEarAudioStreaming,
        // 096 HearingAidTest: the NFC programming capabilities of the offline test mode; no bit is free, so 0 (the offline
        // mode then rests on the aid supporting EXIT_TEST_MODE alone)
        NfcAmpProgramming = 0,
        NfcLcProgramming = 0,
        NfcMagProgramming = 0,

        // 096 DeviceGuide user controls: the two-button CROS default of a physical user control; no bit is free, so 0
        // (HasFlag(0) holds for every aid, so the guide names the two-button CROS presses in their HDI wording)
        PhysicalIO2ButtonCrossDefault = 0,
    }
}
