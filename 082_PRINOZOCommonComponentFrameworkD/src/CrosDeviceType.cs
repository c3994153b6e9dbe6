namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// The role of a hearing aid in a CROS system; the numbers are those the devices report
    /// (1 transmitter, 2 receiver).
    /// </summary>
    public enum CrosDeviceType
    {
        NotApplicable = 0,
        None = NotApplicable,
        Transmitter = 1,
        Receiver = 2,
        HearingAidOnly = 3,
        // The roles a wireless CROS device reports over Bluetooth (0 hearing, 1 programmer, 2 remote).
        Hearing = 4,
        Programmer = 5,
        Remote = 6,
        // Device kinds the feature factories and rules single out.
        Binaural = 7,
        Primary = 8,
        Le = 9,
        Ganymede = 10,
        PiccoloCABridge = 11,
        MockWithHEData = 12,
        CrosIT = 13,

        /// <summary>The spellings most callers use for <see cref="Transmitter"/> and <see cref="Receiver"/>.</summary>
        Cros = Transmitter,
        CrosReceiver = Receiver,

        // Device types the fitting services, indicators, preset movement and communications (054, 039, 004, 111) compare with;
        // no product record of this source sets them.
        CrosTransmitter = Transmitter,
        Combined = 14,
        Hc327Dw = 15,
        CrosT = 16,
        CrosRight = 17,
        Cohen = 18,
        Zenrovio = 19,
        Complementary = 20,

        // 065: its names for the CROS transmitter and receiver (a BiCROS aid receives) and for an aid without CROS
        Tx = Transmitter,
        TransmitterOnly = Transmitter,
        Rx = Receiver,
        Bicros = Receiver,
        MonoAural = HearingAidOnly,

        // 052: members the MVC controllers and models name
        Unspecified = NotApplicable,
        LocalCros = 21,
        Opposite = 22,
        PartialCROS = 23,

        // 042 Commands/Directors: names the commands and directors use
        RemoteTransmitter = 30,
        LeftTransmitter = 31,

        // 097: the role written for both sides when no side is a CROS transmitter (an aid without CROS)
        NormalReceiver = HearingAidOnly,

        // 096 fitting views: the near-field magnetic induction CROS device
        NFMICROS = 24,

        // 096 Reports: the reports' spellings of Rx and Bicros, and single, kit and contralateral CROS
        RX = Rx,
        BiCros = Bicros,
        Single = 25,
        Kit = 26,
        ContralateralCros = 27,

        // 105 Toast: the CROS microphone, which is the transmitter, and ICL3000
        Mic = Transmitter,
        ICL3000 = 28,

        // 105: the CROS device type the audiogram views exempt from the audiogram check
        DIRECT = 29,
        // 096 DeviceUpdate: the remote fitting CROS model that the tier update leaves out
        RemoteFittingCrosModel = 32,

        // 096 AcousticAnalyzer: the CROS device whose sides are never compared
        Xceed = 33,

        // 096 Cros: the side a CROS device reports itself on
        Right = 34,
        Left = 35,

        // 042 ApplyBestFitState: the device that gets no first fit, the transmitter, which only picks up sound (None is an aid
        // without CROS)
        NONE = Transmitter,
    }
}
