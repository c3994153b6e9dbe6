/*
 * Extension methods that read GATT data from a BLE connection and turn failures into return values
 * instead of exceptions. TryReadPnPIdAsync reads the characteristic with a two-byte UUID from the
 * device information service and reports only whether that read completed.
 * TryReadBatteryPercentAsync looks up a battery status characteristic and returns its reading, or
 * 100 when the lookup yields nothing or anything throws.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;

// ReSharper disable once CheckNamespace
namespace ProFit.Framework.Communications.Connection
{
    public static class BleDeviceConnectionExtensions
    {
        private static readonly Uuid PnPIdUuid = new Uuid(new byte[]{0x2A, 0x50});

        public static async Task<bool> TryReadPnPIdAsync(this IBleDeviceConnection? bleConn)
        {
            var logger = Logger.Common();
            var deviceAddress = bleConn?.DeviceAddress;

            try
            {
                // A null connection makes the conditional yield null, and ?? false treats that as
                // not connected, so the read runs only on a non-null, connected object.
                if (bleConn?.IsConnected() ?? false)
                {
                    // The value read is discarded; success means the awaited read finished without
                    // throwing.
                    await bleConn.ReadFromCharacteristicAsync(ZenrovioBleUuids.DeviceInformationServiceUuid, PnPIdUuid).ConfigureAwait(false);
                    return true;
                }

                logger.Info(nameof(BleDeviceConnectionExtensions), FormattableString.Invariant($"{deviceAddress}: Can't read the PnP ID because the aid isn't connected or the connection object was null."));
                return false;
            }
            catch (Exception ex)
            {
                // The exception is logged as a warning and control falls through to the false
                // return below.
                logger.Warn(nameof(BleDeviceConnectionExtensions), FormattableString.Invariant($"{deviceAddress}: Caught {ex.Message} attempting to read the PnP ID"), ex);
            }

            return false;
        }

        public static async Task<int> TryReadBatteryPercentAsync(this IBleDeviceConnection wirelessConnection, Logger logger = null)
        {
            // A caller-supplied logger takes precedence; otherwise the common logger is used.
            if (logger == null)
                logger = Logger.Common();

            try
            {
                logger.BleInfo($"Attempting to retrieve {nameof(IBatteryStatusGattCharacteristic)} from {wirelessConnection.DeviceAddress}");

                var gattCharacteristic = await wirelessConnection.GetGattCharacteristicAsync<IBatteryStatusGattCharacteristic>().ConfigureAwait(false);

                if (gattCharacteristic != null)
                {
                    return await gattCharacteristic.ReadBatteryStatusAsync().ConfigureAwait(false);
                }
            }
            catch
            {
                logger.BleWarn($"Failed to retrieve the {nameof(IBatteryStatusGattCharacteristic)} on device {wirelessConnection.DeviceAddress}");
            }

            // Reached both when the characteristic is null and after a caught exception, so this
            // 100 cannot be distinguished from a real reading of 100.
            return 100;
        }
    }
}
