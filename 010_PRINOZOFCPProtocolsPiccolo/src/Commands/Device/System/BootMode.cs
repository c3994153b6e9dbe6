/*
 * Boot modes with explicit, non-contiguous byte values. Reordering members does not change their
 * values.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    public enum BootMode : byte
    {
        FirmwareInternalFullReset = 0,
        Normal = 0x10, // 16
        Factory = 0x12, // 18
        DFU = 0x16, // 22
    }
}
