using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    /// <summary>Interface defining the structure of the value parameter of a GAP_GATT_ATTR_WRITE command with a list of attributes</summary>
    public interface IGATTAttrWriteParamsBundle : IWireStructure
    {
        /// <summary>
        /// new hides nothing from IWireStructure; these members mirror the single-attribute header
        /// so both shapes read alike.
        /// </summary>
        new Boolean LongWrite { get; }
        new Boolean NoResp { get; }
        new UInt16 ArgCount { get; }
        new UInt16 ConnHandle { get; }
        new UInt16 Reserved { get; }
        /// <summary>
        /// The length of Params is expected to match ArgCount.
        /// </summary>
        IReadOnlyList<IATTAttribute> Params { get; }
    }
}
