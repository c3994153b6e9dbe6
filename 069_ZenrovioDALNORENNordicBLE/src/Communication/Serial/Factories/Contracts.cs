/*
 * Two factories form a chain: a port config yields a raw programmer interface, which the second
 * factory wraps into the byte-protocol comms layer.
 */
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Factories
{
    public interface IVirtualCOMPortFactory
    {
        IInterfaceToProgrammer GetVirtualCOMPort(ISerialPortConfig config);
    }

    public interface INordicByteLayerCommsFactory
    {
        INordicByteLayerComms GetNordicVCP(IInterfaceToProgrammer basePort);
    }
}
