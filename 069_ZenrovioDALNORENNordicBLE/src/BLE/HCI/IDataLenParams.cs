/*
 * Settable data length parameters for one connection: the transmit octet count and the transmit
 * time.
 */
using System;

using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
namespace Zenrovio.DALNOREN.NordicBLE.BLE.HCI
{
    public interface IDataLenParams : IWireStructure
    {
        UInt16 ConnHandle { get; set; }
        UInt16 TxOctects { get; set; }
        UInt16 TxTime { get; set; }
    }
}
