/*
 * Reports test mode from one status bit, 0x8000 by default, read through the base class's
 * IsStatusSet.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class DeviceInTestModeStatusBufferFlag : BitFlagStatusEntry, IDeviceInTestModeStatus
    {
        public DeviceInTestModeStatusBufferFlag(ulong bit = 0x8000)
            : base(bit)
        {
        }

        public bool IsDeviceInTestMode => IsStatusSet;
    }
}
