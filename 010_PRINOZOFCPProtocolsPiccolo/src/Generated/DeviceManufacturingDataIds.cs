/*
 * Identifiers for manufacturing data items, given as explicit hexadecimal numbers that are not
 * contiguous, so each must keep its listed value.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DeviceManufacturingDataIds : int
    {
        /// <summary>
        /// The 24 AdcOffsetTrim ids (four channels by six drives) rise by 2 in listed order, from
        /// 0x4A8 to 0x4D6 = 0x4A8 + 23 × 2. Channels 0–3 come first for drives 2 and 4, then again
        /// for 8 and 16, then for 32 and 64.
        /// </summary>
        AdcOffsetTrimChannel0Drive2 = 0x4A8,
        AdcOffsetTrimChannel0Drive4 = 0x4AA,
        AdcOffsetTrimChannel1Drive2 = 0x4AC,
        AdcOffsetTrimChannel1Drive4 = 0x4AE,
        AdcOffsetTrimChannel2Drive2 = 0x4B0,
        AdcOffsetTrimChannel2Drive4 = 0x4B2,
        AdcOffsetTrimChannel3Drive2 = 0x4B4,
        AdcOffsetTrimChannel3Drive4 = 0x4B6,
        AdcOffsetTrimChannel0Drive8 = 0x4B8,
        AdcOffsetTrimChannel0Drive16 = 0x4BA,
        AdcOffsetTrimChannel1Drive8 = 0x4BC,
        AdcOffsetTrimChannel1Drive16 = 0x4BE,
        AdcOffsetTrimChannel2Drive8 = 0x4C0,
        AdcOffsetTrimChannel2Drive16 = 0x4C2,
        AdcOffsetTrimChannel3Drive8 = 0x4C4,
        AdcOffsetTrimChannel3Drive16 = 0x4C6,
        AdcOffsetTrimChannel0Drive32 = 0x4C8,
        AdcOffsetTrimChannel0Drive64 = 0x4CA,
        AdcOffsetTrimChannel1Drive32 = 0x4CC,
        AdcOffsetTrimChannel1Drive64 = 0x4CE,
        AdcOffsetTrimChannel2Drive32 = 0x4D0,
        AdcOffsetTrimChannel2Drive64 = 0x4D2,
        AdcOffsetTrimChannel3Drive32 = 0x4D4,
        AdcOffsetTrimChannel3Drive64 = 0x4D6,
        CircuitId = 0x542,
        SerialNumber = 0x556,
        NfmiDeviceId = 0x56A,
        BleMacAddress = 0x56E,
        BleRecoveryMacAddress = 0x574,
        FrontMicDecimationFilterGain = 0x582,
        RearMicDecimationFilterGain = 0x584,
        TelecoilDecimationFilterGain = 0x586,
        /// <summary>
        /// The three amp gains are one apart (0x58A, 0x58B, 0x58C), while the decimation gains
        /// before them are two apart.
        /// </summary>
        FrontMicAmpGain = 0x58A,
        RearMicAmpGain = 0x58B,
        TelecoilAmpGain = 0x58C,
        CalibrateMicrophoneSensitivityCompleted = 0x58E,
        IdentityResolvingKey = 0x5C2,
        PiccoloPrivateUniqueKey = 0x5D2,
        ProvisionedSetIdentityResolvingKey = 0x5E2,
    }
}
