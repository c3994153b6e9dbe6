/*
 * Event codes per service group. Each enum is byte-backed, so any value from 0 to 255 casts in.
 * Invalid is 0 in every group, and StatusChanged is 0x1 in each group that lists it.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DeviceGroupEventCode : byte
    {
        Invalid = 0x0,
        StatusChanged = 0x1,
        ServiceException = 0x5,
        NvmError = 0x6,
        ServiceUnavailable = 0x7,
        ConnectionInactive = 0x8,
        ServicesReset = 0x9,
        PiccoloKeepAliveTimeout = 0xA,
    }

    public enum DFUGroupEventCode : byte
    {
        Invalid = 0x0,
        StatusChanged = 0x1,
        ControlsChanged = 0x2,
        RequestCompleted = 0x4,
    }

    public enum AudioGroupEventCode : byte
    {
        Invalid = 0x0,
        StatusChanged = 0x1,
        ControlsChanged = 0x2,
    }

    public enum DebugGroupEventCode : byte
    {
        Invalid = 0x0,
        StatusChanged = 0x1,
        ControlsChanged = 0x2,
    }

    public enum AFSGroupEventCode : byte
    {
        Invalid = 0x0,
        FileChanged = 0x4,
    }
}
