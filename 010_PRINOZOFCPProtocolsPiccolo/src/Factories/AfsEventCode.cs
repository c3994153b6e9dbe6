/*
 * Names byte event codes, with zero reserved as Invalid and 0x04 as FileChanged.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    public enum AfsEventCode : byte
    {
        Invalid = 0x00,
        FileChanged = 0x04,
    }
}
