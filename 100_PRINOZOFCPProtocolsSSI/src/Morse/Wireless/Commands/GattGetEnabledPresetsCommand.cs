/*
 * Reads a GATT characteristic that holds a 32-bit bitmask and returns the indices of its set bits
 * in ascending order. The call blocks until the asynchronous read finishes.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Morse.Wireless.Commands
{
    public class GattGetEnabledPresetsCommand : IGattGetEnabledPresetsCommand
    {
        [NeedsDependency]
        private readonly IBluetoothGattAccess _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public IReadOnlyCollection<int> GetEnabledPresets()
        {
            var response = _connection.ReadFromCharacteristicAsync(ZenrovioBleUuids.ShipServiceUuid, ZenrovioBleUuids.ShipAvailableMemoryBitmaskUuid).AwaitSynchronously();

            // On big-endian hosts the bytes are reversed so that ToInt32 always reads the value as
            // little-endian.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(response);
            }

            var enabledBitmask = BitConverter.ToInt32(response, 0);

            var result = new List<int>();

            // All 32 bits are checked, including bit 31, whose mask is negative. For example, the
            // bytes 05 00 00 00 give 5 and the list [0, 2].
            for (var i = 0; i < sizeof(int) * 8; i++)
            {
                if ((enabledBitmask & (1 << i)) != 0)
                {
                    result.Add(i);
                }
            }

            _logger.Debug(() => "Response from reading 'Available Memory Bitmask' GATT Characteristic: " + string.Join(",", result));

            return result;
        }
    }
}
