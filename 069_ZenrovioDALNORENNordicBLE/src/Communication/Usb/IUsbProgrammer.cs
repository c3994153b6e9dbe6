using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Usb;

/// <summary>
/// A dongle's link over its WinUSB device interface, used where a virtual COM port would be.
/// </summary>
public interface IUsbProgrammer : IInterfaceToProgrammer
{
}
