using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

using static System.MemoryExtensions;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    /// <summary>Interface defining a object which describes an individual GATT service structure returned from a BLE Dongle.</summary>
    public interface IGATTService : IWireStructure
    {
        /// <summary>The starting handle of the range of attribute which defines a single, implmentable service.</summary>
        UInt16 StartHandle { get; }
        /// <summary>The ending handle of the range of attribute which defines a single, implmentable service.</summary>
        UInt16 EndHandle { get; }
        /// <summary>
        /// Services are keyed by this UUID in KnownServices.
        /// </summary>
        IUUID Uuid { get; }
        /// <summary>The the characteristics (if any) associated with this service, indexed by their UUIDs</summary>
        IReadOnlyDictionary<IUUID, IGATTCharacteristic> DiscoveredCharacteristics { get; }
    }
}
