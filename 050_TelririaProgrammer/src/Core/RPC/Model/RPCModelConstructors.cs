/*
 * Adds constructors to partial request messages, each chaining to the parameterless constructor so
 * the repeated UUID field exists before the list is copied in. A null list leaves the field empty,
 * the same as passing none. Items are copied in their given order, and duplicates are kept.
 */
using System.Collections.Generic;

namespace Telriria.Programmer.Core.RPC.Model
{
    // Requests that carry a list of UUIDs to filter on are built from that list.

    public sealed partial class ScanForPeripheralsRequest
    {
        public ScanForPeripheralsRequest(IEnumerable<UUID> serviceUUIDs) : this()
        {
            // Protobuf repeated fields reject null elements, so a null UUID inside the list throws
            // here.
            if (serviceUUIDs != null) ServiceUUIDs.AddRange(serviceUUIDs);
        }
    }

    public sealed partial class LoadPairedPeripheralsRequest
    {
        public LoadPairedPeripheralsRequest(IEnumerable<UUID> serviceUUIDs) : this()
        {
            if (serviceUUIDs != null) ServiceUUIDs.AddRange(serviceUUIDs);
        }
    }

    public sealed partial class DiscoverServicesRequest
    {
        public DiscoverServicesRequest(IEnumerable<UUID> serviceUUIDs) : this()
        {
            if (serviceUUIDs != null) ServiceUUIDs.AddRange(serviceUUIDs);
        }
    }

    public sealed partial class DiscoverIncludedServicesRequest
    {
        public DiscoverIncludedServicesRequest(IEnumerable<UUID> serviceUUIDs) : this()
        {
            if (serviceUUIDs != null) ServiceUUIDs.AddRange(serviceUUIDs);
        }
    }

    public sealed partial class DiscoverCharacteristicsRequest
    {
        public DiscoverCharacteristicsRequest(IEnumerable<UUID> characteristicUUIDs) : this()
        {
            if (characteristicUUIDs != null) CharacteristicUUIDs.AddRange(characteristicUUIDs);
        }
    }
}
