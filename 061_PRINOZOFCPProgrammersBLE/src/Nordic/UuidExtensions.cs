/*
 * Converts the generic Uuid into a Nordic UUID for 16-, 32- or 128-bit values. It reverses the
 * byte order of 128-bit values, mirroring IUUIDExtensions, so a round trip through both converters
 * gives back the original bytes.
 */
using System;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    public static class UuidExtensions
    {
        /// <summary>
        /// Converts a <see cref="Uuid"/> to a nordic UUID. Available UUID types are: 16bit alias, 32bit alias, 128bit. 
        /// </summary>
        public static Zenrovio.DALNOREN.NordicBLE.BLE.IUUID ToNordicUUID(this Uuid uuid)
        {
            switch(uuid.BitCount)
            {
                case 16:
                case 32:
                    // Short alias values are passed as they are, read from offset 0.
                    return Zenrovio.DALNOREN.NordicBLE.BLE.UUID.CreateUUIDKeyManually(uuid.ToByteArray(), 0);
                
                case 128:
                    {
                        // The Uuid's bytes are reversed to the order the Nordic side stores.
                        var data = uuid.ToByteArray();
                        Array.Reverse(data);
                        return Zenrovio.DALNOREN.NordicBLE.BLE.UUID.CreateUUIDKeyManually(data, 0);
                    }

                default:
                    // Any other bit count cannot be mapped and throws.
                    throw new ArgumentOutOfRangeException(nameof(uuid), $"Invalid bitcount {uuid.BitCount}");
            }

        }
    }
}
