/*
 * Names the same three target ids as the hash enum: 0x03, 0x04 and 0x08.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DfuNvmBlockTargetIdsV1
    {
        EzairoEeprom = 0x03,
        EzairoFlash = 0x04,
        NfmiNvm = 0x08,
    }
}
