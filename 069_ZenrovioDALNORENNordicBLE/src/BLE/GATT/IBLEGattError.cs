using System;
using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    /// <summary>Interface defining the structure for reporting GATT Communication errors</summary>
    public interface IBLEGattError : IWireStructure
    {
        /// <summary>the status code indicating if an error occurred or not.</summary>
        UInt16 Status { get; }
        /// <summary>the attribute handle being accessed - where an error occurred</summary>
        UInt16 AttHandle { get; }
    }
}
