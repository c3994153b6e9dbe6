using System;
using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    /// <summary>Interface defining the structure of an peripheral MTU exchange result notification</summary>
    public interface IMTUExchangeResult : IWireStructure
    {
        /// <summary>
        /// MTU is the value agreed with the peer for ConnHandle.
        /// </summary>
        UInt16 Status { get; }
        UInt16 AttHandle { get; }
        UInt16 ConnHandle { get; }
        UInt16 MTU { get; }
    }
}
