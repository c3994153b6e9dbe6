/*
 * Byte event codes where 0x00 is invalid; only 0x06 and 0x07 are named.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum ENSGroupEventCode : byte
    {
        Invalid = 0x00,
        EventOverflow = 0x06,
        Wakeup = 0x07,
    }
}
