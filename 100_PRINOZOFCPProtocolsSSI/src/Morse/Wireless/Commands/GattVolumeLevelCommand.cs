/*
 * Exposes a volume level stored in byte 1 of a GATT characteristic and blocks on each read and
 * write. The setter reads the current characteristic value, replaces only byte 1 and writes the
 * whole buffer back, so the other bytes keep the values just read.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Morse.Wireless.Commands
{
    public class GattVolumeLevelCommand : IAuxiliaryVolumeLevelCommand
    {
        [NeedsDependency]
        private readonly IBluetoothGattAccess _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// This is a computed property, so every access performs a new characteristic read.
        /// </summary>
        private byte[] Buffer => _connection.ReadFromCharacteristicAsync(ZenrovioBleUuids.ShipServiceUuid, ZenrovioBleUuids.GattVolumeLevelCommandUuid).AwaitSynchronously();

        public double VolumeLevel

        {
            get
            {
                _logger.Debug("Get Volume Level -> {0}", (double)Buffer[1]);
                return Buffer[1];
            }

            set
            {
                var updatedBuffer = Buffer;

                updatedBuffer[1] = (byte)value;

                _connection.WriteToCharacteristicAsync(ZenrovioBleUuids.ShipServiceUuid, ZenrovioBleUuids.GattVolumeLevelCommandUuid, updatedBuffer).AwaitSynchronously();

                _logger.Debug("Set Volume Level -> {0}", value);
            }
        }
    }
}
