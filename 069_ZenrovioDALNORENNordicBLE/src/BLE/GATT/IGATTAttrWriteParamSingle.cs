using System;
using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    /// <summary>Interface defining the structure of the value parameter of a GAP_GATT_ATTR_WRITE command with just one attribute</summary>
    public interface IGATTAttrWriteParamSingle : IWireStructure
    {
        /// <summary>
        /// Write command header for a single attribute; ArgCount counts the attributes that follow.
        /// </summary>
        Boolean LongWrite { get; }
        Boolean NoResp { get; }
        UInt16 ArgCount { get; }
        UInt16 ConnHandle { get; }
        UInt16 Reserved { get; }
        IATTAttribute Param { get; }
    }
}
