/*
 * Keeps the discovered GATT table: services keyed by UUID, each holding its characteristics, plus
 * a cache that maps a handle to a characteristic for lookups by handle. A service must be stored
 * before any of its characteristics, because adding a characteristic finds its parent by UUID.
 * Each public method takes the same lock. Clearing drops the services and the handle cache
 * together.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt
{
    internal class GattClienStoreWithWriteAccess : IGattClientStoreWriteAccess
    {
        private readonly Dictionary<Uuid, IUpdateableGattService> _services = new Dictionary<Uuid, IUpdateableGattService>();
        private readonly Dictionary<int, IBleCharacteristic> _notificationHandleToCharacteristicCache = new Dictionary<int, IBleCharacteristic>();
        private readonly object _dictionaryLock = new object();

        public void AddOrUpdateCharacteristic(IBleCharacteristic characteristic)
        {
            lock (_dictionaryLock)
            {
                if (!_services.TryGetValue(characteristic.ContainingService.Uuid, out var containingService))
                {
                    // Throws rather than creating the service, so adding a characteristic fails if
                    // its service was never added or has been cleared.
                    throw new System.InvalidOperationException($"The containing service of characteristic {characteristic.Uuid} is not in the store.");
                }

                containingService.AddOrUpdateDescendant(characteristic);
            }
        }

        public void AddOrUpdateService(IUpdateableGattService service)
        {
            lock (_dictionaryLock)
            {
                _services[service.Uuid] = service;
            }
        }

        public void ClearGattClientStore()
        {
            lock (_dictionaryLock)
            {
                _services.Clear();
                // The cache must be cleared with the services; otherwise handle lookups would
                // still return characteristics from the cleared table.
                _notificationHandleToCharacteristicCache.Clear();
            }
        }

        public IReadOnlyList<(Uuid uuid, int handle, int? endHandle)> GetAllStoredServiceUuidsAndHandleRangeIfKnown()
        {
            lock (_dictionaryLock)
            {
                var result = new List<(Uuid uuid, int handle, int? endHandle)>(_services.Count);
                foreach (var service in _services.Values)
                {
                    // The end handle is always filled in here, because every stored service
                    // carries one.
                    result.Add((service.Uuid, service.Handle, service.EndHandle));
                }

                return result;
            }
        }

        public void MarkServiceCharacteristicDiscoveryAsComplete(Uuid serviceUuid)
        {
            lock (_dictionaryLock)
            {
                // An unknown service UUID is ignored without error.
                if (_services.TryGetValue(serviceUuid, out var service))
                {
                    service.MarkAttributeDescendentDiscoveryAsComplete();
                }
            }
        }

        public bool TryGetCharacteristicByHandleValueRange(int handleValue, out IBleCharacteristic characteristic)
        {
            characteristic = null;
            // A handle outside 0 to 65535 throws before the lock is taken.
            handleValue.ThrowIfOutOfBounds(nameof(handleValue), ushort.MinValue, ushort.MaxValue);

            lock (_dictionaryLock)
            {
                // A cache hit returns without scanning, and cache entries stay until the store is
                // cleared.
                if (_notificationHandleToCharacteristicCache.TryGetValue(handleValue, out characteristic))
                {
                    return true;
                }

                // Example: with services at 0x01-0x0B and 0x20-0x30, handle 0x25 picks the second;
                // the first range that contains the handle wins.
                var service = _services.Values.FirstOrDefault(x => x.Handle <= handleValue && x.EndHandle >= handleValue);
                if (service == null)
                {
                    return false;
                }

                // Matches on the characteristic's range, from its declaration handle to its end
                // handle, so a value or descriptor handle inside that range also resolves to the
                // characteristic.
                characteristic = service.Characteristics.Values.FirstOrDefault(x => x.Handle <= handleValue && x.EndHandle >= handleValue);
                if (characteristic == null)
                {
                    return false;
                }

                // Only successful lookups are cached; a miss is searched again the next time.
                _notificationHandleToCharacteristicCache[handleValue] = characteristic;
                return true;
            }
        }

        public bool TryGetCharacteristicOfService(Uuid serviceUuid, Uuid characteristicUuid, out IBleCharacteristic characteristic)
        {
            characteristic = null;
            lock (_dictionaryLock)
            {
                if (!_services.TryGetValue(serviceUuid, out var service))
                {
                    return false;
                }

                return service.Characteristics.TryGetValue(characteristicUuid, out characteristic);
            }
        }

        public bool TryGetService(Uuid serviceUuid, out IBleService service)
        {
            service = null;
            lock (_dictionaryLock)
            {
                if (_services.TryGetValue(serviceUuid, out var storedService))
                {
                    service = storedService;
                    return true;
                }

                return false;
            }
        }
    }
}
