using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    /// <summary>Interface defining the methods of a GATT Service class used to drive client side service discovery operations</summary>
    public interface IGATTClientDiscovery
    {

        /// <summary>Returns the services known to the GATT stack for the subject peripheral</summary>
        /// <returns>An array of service definition objects</returns>
        IReadOnlyDictionary<BLE.IUUID, IGATTService> KnownServices { get; }

        /// <summary>Initiates a primary service discovery procedure on the subject peripheral</summary>
        /// <param name="forgetExistingServices">If true, performs a fresh discovery, causing any existing services to be evicted from the stack database and declares new values; otherwise pulls from the known cache.</param>
        /// <returns>An array of service definition objects</returns>
        Task<IReadOnlyList<IGATTService>> DiscoverPrimaryServicesAsync(Boolean forgetExistingServices = false, System.Threading.CancellationToken token=default);

        /// <summary>Search the known cache or performs a specific service discovery for a service with the provided UUID</summary>
        /// <param name="serviceUUID">An instance of the <see cref="IUUID"/> representing the UUID of the service for whom to search</param>
        /// <param name="token">A <see cref="CancellationToken"/> optionally passed by the caller wityh which to cancel the pending operation</param>
        /// <returns>A <see cref="IGATTService"/>-conforming instance populated with info from the BLE dongle.</returns>
        Task<IGATTService> FindServiceByUuidAsync(BLE.IUUID serviceUUID, System.Threading.CancellationToken token = default);

        /// <summary>Initiates a characteristic discovery procedure on the subject peripheral</summary>
        /// <param name="service">The service object for which to discover characteristics</param>
        /// <returns>An array of characteristic objects</returns>
        Task<IReadOnlyList<IGATTCharacteristic>> DiscoverAllCharacteristicsOfServiceAsync(IGATTService service, System.Threading.CancellationToken token=default);

        /// <summary>Initiates a characteristic discovery procedure on the subject peripheral</summary>
        /// <param name="service">The service object for which to discover characteristics</param>
        /// <param name="characteristicUuid">The UUID of the characteristic for which to discover attributes</param>
        /// <returns>An array of characteristic objects</returns>
        Task<IGATTCharacteristic> DiscoverCharacteristicOfServiceByUuidAsync(IGATTService service, BLE.IUUID characteristicUuid, System.Threading.CancellationToken token = default);

        /// <summary>Initiates a descriptor discovery procedure on the subject peripheral</summary>
        /// <param name="characteristic">The characteristic object for which to discover descriptors</param>
        /// <returns>An array of descriptor objects</returns>
        Task<IReadOnlyList<IGATTDescriptor>> DiscoverAllDescriptorsOfCharacteristicAsync(IGATTCharacteristic characteristic, System.Threading.CancellationToken token=default);
    }
}
