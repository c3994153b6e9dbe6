/*
 * Builds a UsbProgrammer from the port name in the given serial configuration, so the configured
 * PortName serves as the USB device interface path.
 */
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Factories;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Usb
{
    public class UsbConnectionFactory : IVirtualCOMPortFactory
    {
        public IInterfaceToProgrammer GetVirtualCOMPort(ISerialPortConfig config)
        {
            return new UsbProgrammer(config.PortName);
        }
    }
}
