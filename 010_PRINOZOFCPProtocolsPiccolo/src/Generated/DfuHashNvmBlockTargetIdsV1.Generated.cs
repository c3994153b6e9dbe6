/*
 * Names three NVM block target ids: 0x03, 0x04 and 0x08.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DfuHashNvmBlockTargetIdsV1
    {
        EzairoEeprom = 0x03,
        EzairoFlash = 0x04,
        NfmiNvm = 0x08,
    }
}
