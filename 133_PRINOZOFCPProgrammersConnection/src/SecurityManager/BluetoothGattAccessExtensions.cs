using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Provides extension methods for the <see cref="IBluetoothGattAccess"/> interface.
    /// </summary>
    public static class BluetoothGattAccessExtensions
    {
        /// <summary>
        /// Disables scatternet operation between the two aids, which effectively disables C2C communication (but <b>not</b> ear-to-ear programming, which works normally)
        /// by writing to the Scatternet Enabled characteristic.
        /// </summary>
        /// <remarks>
        /// The Scatternet Enabled characteristic is a Zenrovio-specific GATT characteristic which disables the slave from broadcasting.
        /// This method differs from <see cref="IScatternetEnabledGattCharacteristic.SetScatternetStateAsync"/> by automatically interrogating
        /// the characteristic object to determine if it supports <see cref="ScatternetState.DisableAndRetainExistingE2EConnections"/>. If
        /// it is supported and requested, it is used; otherwise, <see cref="ScatternetState.Disable"/> is used.
        /// Because this takes effect immediately, it immediately disconnects the current GATT connection.
        /// </remarks>
        /// <param name="retainExistingE2eConnectionsIfSupported">Whether or not existing e2e connections should be retained if supported.</param>
        public static async Task DisableScatternetAsync(this IBluetoothGattAccess bluetoothGattAccess, bool retainExistingE2eConnectionsIfSupported = false)
        {
            bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
            // The characteristic lookup returns null when the device lacks it or the connection
            // has dropped.
            var configChar = await bluetoothGattAccess.GetGattCharacteristicAsync<IScatternetEnabledGattCharacteristic>().ConfigureAwait(false);

            if (configChar == null)
            {
                throw new InvalidOperationException($"The {nameof(IScatternetEnabledGattCharacteristic)} could not be found on the device or the device isn't connected anymore.");
            }

            // Plain Disable is the fallback whenever retention is not requested or the
            // characteristic does not list the retaining state.
            ScatternetState stateToUse = ScatternetState.Disable;

            if (retainExistingE2eConnectionsIfSupported && configChar.SupportedStates.Contains(ScatternetState.DisableAndRetainExistingE2EConnections))
            {
                stateToUse = ScatternetState.DisableAndRetainExistingE2EConnections;
            }

            // This write takes effect at once and drops the current GATT connection, so nothing
            // after it should rely on the link.
            await configChar.SetScatternetStateAsync(stateToUse).ConfigureAwait(false);
        }
    }
}
