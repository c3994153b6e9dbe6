/*
 * Describes a discovered GATT characteristic as a wire structure: its definition and value
 * handles, its properties as both the raw byte and parsed flags, its UUID and any descriptors
 * found for it.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net.NetworkInformation;

using static System.MemoryExtensions;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public interface IGATTCharacteristic : IWireStructure
    {
        UInt16 DefinitionHandle { get; }
        UInt16 ValueHandle { get; }
        Byte PropertiesRaw { get; }
        IReadOnlyCollection<CharPropFlags> PropertiesParsed { get; }
        BLE.IUUID Uuid { get; }
        IReadOnlyList<IGATTDescriptor> Descriptors { get; }
    }
}
