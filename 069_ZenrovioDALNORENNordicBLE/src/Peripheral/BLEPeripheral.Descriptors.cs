/// <summary>
/// <para>
/// Provides BLE communications, GATT, and GAP functionality for a BLE Peripheral.
/// </para>
/// <para>
/// Mostly implements the IGATTClientDiscovery, IBLEDeviceInformation, Logging.ILogConsumer, and IConnectable interfaces.
/// </para>
/// </summary>

using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenrovio.DALNOREN.NordicBLE.Peripheral
{
    public partial class BLEPeripheral : IBLEPeripheral, IBLEDeviceInformation, IGATTClientDiscovery, IConnectable, IAsyncDisposable, ILogConsumer
    {
        public async Task<IReadOnlyList<IGATTDescriptor>> DiscoverAllDescriptorsOfCharacteristicAsync(IGATTCharacteristic characteristic, CancellationToken token)
        {
            _ = characteristic ?? throw new ArgumentNullException(nameof(characteristic));

            // The definition (declaration) handle must come before the value handle, or no valid
            // descriptor range can follow the value.
            if (characteristic.DefinitionHandle >= characteristic.ValueHandle)
            {
                throw new ArgumentOutOfRangeException(nameof(characteristic), $"Characteristic {characteristic.Uuid} had invalid handle definition: {characteristic.DefinitionHandle}, value: {characteristic.ValueHandle}. Definition handle must be less than value handle - address {MACAddress}");
            }

            // The command lock is held for the whole call, covering both the nested characteristic
            // discovery and the cache update, so no other command runs in between.
            using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
            {
                // The strict lower bound skips the service's own start handle, so only a
                // definition handle inside the service's range matches.
                var service = _services.Values.FirstOrDefault(x => x.StartHandle < characteristic.DefinitionHandle && characteristic.DefinitionHandle <= x.EndHandle);
                CharacteristicNode cNode = service?.Characteristics?.Values?.FirstOrDefault(x => x.Value.DefinitionHandle == characteristic.DefinitionHandle);
                // Descriptors are searched from the value handle onward. With no cached service,
                // the search runs to the end of the handle space.
                ushort startHandle = characteristic.ValueHandle;
                ushort endHandle = ushort.MaxValue;
                CharacteristicNode node = service?.Characteristics?.FirstOrDefault(x => x.Key == characteristic.DefinitionHandle).Value;

                if (cNode != null)
                {
                    // Characteristic definition handle matched
                    var serviceOffset = cNode.EndHandle;
                    // When the characteristic is already cached, its range ends at the cached
                    // cNode.EndHandle.
                    endHandle = serviceOffset;
                    // When no node exists for this definition handle, the fallback makes both
                    // sides equal, so UpdateEndHandle is only called on a non-null node whose
                    // cached end differs.
                    if (serviceOffset != (node?.EndHandle ?? endHandle))
                    {
                        node.UpdateEndHandle(endHandle);
                    }
                }
                else if (service != null)
                {
                    // With every characteristic of the service known, the service's end handle
                    // serves as the upper bound.
                    if (service.AllCharacteristicsFound)
                    {
                        endHandle = service.EndHandle;
                    }
                    // Insufficient characteristic, search can't range overlap
                    else
                    {
                        ushort serviceEndHandle = service.EndHandle;
                        ushort upperBound = service.EndHandle;
                        // The next characteristic is looked for just past the value handle, or
                        // past the last known descriptor. For example, value 0x10 with a last
                        // descriptor at 0x12 gives a lower bound of 0x13.
                        ushort lowerBound = (ushort)(characteristic.ValueHandle + 1);

                        if ((characteristic.Descriptors?.Count ?? 0) > 0)
                        {
                            lowerBound = (ushort)(characteristic.Descriptors.Last().Handle + 1);
                        }

                        // A narrow gap skips the extra discovery. For example, lower 0x20 and
                        // upper 0x21 differ by 1, so the range ends at the service end.
                        if (upperBound - lowerBound >= 2)
                        {
                            var characteristics = await DiscoverCharacteristicsOfServiceByRangeAsync(lowerBound, upperBound, token)
                                .ConfigureAwait(false);

                            if (characteristics.Count > 0)
                            {
                                // The first characteristic found after this one closes its range.
                                // For example, a definition at 0x25 makes the end handle 0x24.
                                serviceEndHandle = (ushort)(characteristics.First().DefinitionHandle - 1);
                            }
                        }

                        endHandle = serviceEndHandle;
                    }
                }

                var result = await DiscoverAllDescriptorsOfCharacteristicAsync(startHandle, endHandle, token).ConfigureAwait(false);

                // Results go into the cache only when both the cached service and the
                // characteristic node exist and at least one descriptor was found.
                if (service != null && node != null && result.Count > 0)
                {
                    foreach (var entry in result)
                    {
                        node.AddDescriptor(entry);
                    }
                    // After the descriptors are added, the service is marked stale and its value
                    // is republished under its UUID, inside the lock that guards that map.
                    service.MarkStale();

                    lock (_knownServicesByUUIDLock)
                    {
                        _knownServicesByUUID[service.Uuid] = service.Value;
                    }
                }

                return result;
            }
        }
    }
}
