using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Protocols.Commands
{
    /// <summary>
    /// Command class for getting Gatt Version information.
    /// Implementers are expected to combine this command in their own IParameterProcessor implementation to support Gatt version reading.
    /// </summary>
    public abstract class GattVersionNumberCommand
    {
        /// <summary>
        /// Bluetooth GATT UUID for reading the versions.
        /// The reverse-endian-order compatibility with Bluegiga calls is accounted for in the Uuid class.
        /// </summary>
        public static readonly string EzairoVersionNumbersUuid = "43a7fe35b0584eafe111ead424986c89";

        /// <summary>
        /// Bluetooth GATT UUID for reading the versions.
        /// The reverse-endian-order compatibility with Bluegiga calls is accounted for in the Uuid class.
        /// </summary>
        public static readonly Uuid EzairoVersionNumbersBleUuid = new Uuid(EzairoVersionNumbersUuid.GetBytesFromHexString().Reverse().ToArray());

        /// <summary>
        /// The cached value is the Task itself, so concurrent and later callers share one read, and
        /// a faulted read stays cached until a forced read.
        /// </summary>
        private readonly CachedCommand<Task<byte[]>> _cachedCommand;

        /// <summary>
        /// The access is declared optional but is used without a null check, so it must be set
        /// before a version read runs.
        /// </summary>
        [NeedsDependency]
        private readonly IBluetoothGattAccess? _gattAccess;

        private readonly bool _preferEzairoVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="GattVersionNumberCommand"/> class.
        /// </summary>
        /// <remarks>
        /// The required dependencies are given as optional to prevent this class from being registered.
        /// </remarks>
        /// <param name="gattAccess">The Bluetooth GATT access (optional).</param>
        /// <param name="preferEzairoVersion">Whether or not to prefer the Ezairo version UUID (true) or the original version UUID.</param>
        protected GattVersionNumberCommand(IBluetoothGattAccess? gattAccess = null, bool preferEzairoVersion = true)
        {
            _gattAccess = gattAccess;
            _preferEzairoVersion = preferEzairoVersion;
            // The delegate is not invoked here; the first GATT read happens on the first call to
            // GetVersionNumberDataAsync.
            _cachedCommand = new CachedCommand<Task<byte[]>>(ProcessGetVersionNumberGattCommandAsync);
        }

        /// <summary>
        /// Process the GattCommand to retrieve the Version information.
        /// </summary>
        private async Task<byte[]> ProcessGetVersionNumberGattCommandAsync()
        {
            if (_preferEzairoVersion)
            {
                // Any failure reading the preferred characteristic drops through to the generic
                // versions characteristic below instead of failing the call.
                try
                {
                    return await _gattAccess!.ReadFromCharacteristicAsync(ZenrovioBleUuids.HearingDeviceDiscoveryService, ZenrovioBleUuids.EzairoVersionNumbersUuid)
                        .ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // try other version number characteristic
                }
            }

            // This path runs when the preferred read is turned off or has thrown.
            IVersionsGattCharacteristic? versionsGattCharacteristic = await _gattAccess!.GetGattCharacteristicAsync<IVersionsGattCharacteristic>().ConfigureAwait(false);

            // A device without the versions characteristic cannot report versions at all, so this
            // is an error rather than an empty result.
            if (versionsGattCharacteristic == null)
            {
                throw new InvalidOperationException("The Versions GATT characteristic is not supported, cannot retrieve Version information.");
            }

            return await _gattAccess!.ReadFromCharacteristicAsync(versionsGattCharacteristic.ServiceUuid, versionsGattCharacteristic.CharacteristicUuid)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Read the value of the Versions GATT characteristic.
        /// </summary>
        /// <param name="forceRead">
        /// Flag indicating whether to skip and/or update the internal storage.
        /// </param>
        /// <returns>Byte array containing the GATT value.</returns>
        protected Task<byte[]> GetVersionNumberDataAsync(bool forceRead = false)
        {
            // With forceRead false every caller after the first gets the same Task and the same
            // bytes; forceRead starts a fresh GATT read.
            return _cachedCommand.Command(forceRead);
        }
    }
}
