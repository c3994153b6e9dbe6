/*
 * Erase targets share 0x03 and 0x04 with the NVM block targets and add 0x0B.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum EraseMemoryTargetIdsV1
    {
        EzairoEeprom = 0x03,
        EzairoFlash = 0x04,
        WearLevel = 0x0B,
    }
}
