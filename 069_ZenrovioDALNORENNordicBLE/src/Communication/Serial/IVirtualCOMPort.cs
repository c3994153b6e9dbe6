/*
 * Extends the programmer interface with the serial settings the port was built from, and opens
 * internal members to the UnitTesting.Serial assembly.
 */
using System.IO.Ports;
using System.Runtime.CompilerServices;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Factories;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

[assembly:InternalsVisibleTo("UnitTesting.Serial")]
namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial
{
    public interface IVirtualCOMPort : IInterfaceToProgrammer
    {
        ISerialPortConfig PortConfig { get; }
    }
}
