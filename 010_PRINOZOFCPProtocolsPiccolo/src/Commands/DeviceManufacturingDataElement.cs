/*
 * Names manufacturing data elements by ushort value in two regions: ADC offset trims at 0x04A8 to
 * 0x04D6, and other device manufacturing items at 0x0542 to 0x05D2, ascending within each.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Aid Offline Manufacturing Data elements.
    /// </summary>
    public enum DeviceManufacturingDataElement : ushort
    {
        #region AdcOffset

        /// <summary>
        /// The 24 ADC trim entries each sit 2 above the previous one: three trim groups of four
        /// channels with two drive values each. For example, Trim1Channel0Drive8 is entry 8, so it
        /// is 0x04A8 + 8 × 2 = 0x04B8.
        /// </summary>
        AdcOffsetTrim0Channel0Drive2 = 0x04A8,
        AdcOffsetTrim0Channel0Drive4 = 0x04AA,
        AdcOffsetTrim0Channel1Drive2 = 0x04AC,
        AdcOffsetTrim0Channel1Drive4 = 0x04AE,
        AdcOffsetTrim0Channel2Drive2 = 0x04B0,
        AdcOffsetTrim0Channel2Drive4 = 0x04B2,
        AdcOffsetTrim0Channel3Drive2 = 0x04B4,
        AdcOffsetTrim0Channel3Drive4 = 0x04B6,

        /// <summary>
        /// Drive values go up per trim group: 2 and 4 in group 0, 8 and 16 here, then 32 and 64.
        /// </summary>
        AdcOffsetTrim1Channel0Drive8 = 0x04B8,
        AdcOffsetTrim1Channel0Drive16 = 0x04BA,
        AdcOffsetTrim1Channel1Drive8 = 0x04BC,
        AdcOffsetTrim1Channel1Drive16 = 0x04BE,
        AdcOffsetTrim1Channel2Drive8 = 0x04C0,
        AdcOffsetTrim1Channel2Drive16 = 0x04C2,
        AdcOffsetTrim1Channel3Drive8 = 0x04C4,
        AdcOffsetTrim1Channel3Drive16 = 0x04C6,

        AdcOffsetTrim2Channel0Drive32 = 0x04C8,
        AdcOffsetTrim2Channel0Drive64 = 0x04CA,
        AdcOffsetTrim2Channel1Drive32 = 0x04CC,
        AdcOffsetTrim2Channel1Drive64 = 0x04CE,
        AdcOffsetTrim2Channel2Drive32 = 0x04D0,
        AdcOffsetTrim2Channel2Drive64 = 0x04D2,
        AdcOffsetTrim2Channel3Drive32 = 0x04D4,
        AdcOffsetTrim2Channel3Drive64 = 0x04D6,

        #endregion
        #region Device Manufacturing

        CircuitId = 0x0542,
        SerialNumber = 0x0556,
        NfmiDeviceId = 0x056A,
        BleMacAddress = 0x056E,
        FrontMicDecimationFilterGain = 0x0582,
        RearMicDecimationFilterGain = 0x0584,
        TelecoilDecimationFilterGain = 0x0586,
        /// <summary>
        /// The three amp-gain values step by 1, unlike the decimation-filter gains above, which are
        /// 2 apart.
        /// </summary>
        FrontMicAmpGain = 0x058A,
        RearMicAmpGain = 0x058B,
        TelecoilAmpGain = 0x058C,
        CalibrateMicrophoneSensitivityCompleted = 0x058E,
        IdentityResolvingKey = 0x05C2,
        PiccoloPrivateUniqueKey = 0x05D2,

        #endregion
    }
}
