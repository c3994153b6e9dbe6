/*
 * Describes one discovered GATT descriptor by its attribute handle and UUID, exchanged as a wire
 * structure.
 */
using System;
using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public interface IGATTDescriptor : IWireStructure
    {
        UInt16 Handle { get; }
        IUUID Uuid { get; }
    }
}
