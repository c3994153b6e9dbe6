using PRINOZO.FCP.Programmers.Connection.Gatt;
using System;
using Nibelung2.Domain;
using Uuid = PRINOZO.FCP.Programmers.Connection.Gatt.Uuid;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    /// <summary>
    /// Only 16- and 32-bit UUIDs are byte-reversed. 128-bit UUIDs are copied with their bytes in
    /// the same order in both directions.
    /// </summary>
    public static class NoahlinkWireless2UuidConverter
    {
        /// <summary>
        /// Converts a raw BE UUID into an LE UUID for the NoahLink wireless.
        /// </summary>
        /// <param name="bigEndianUuid">The BE UUID.</param>
        /// <returns>The LE UUID.</returns>
        public static Nibelung2.Domain.Uuid ConvertBigEndianUuidToNoahLinkWirelesssUuid(this Uuid bigEndianUuid)
        {
            // A 128-bit UUID keeps its byte order. Only the shorter forms are reversed below.
            if (bigEndianUuid.BitCount == 128)
            {
                return new Uuid128(bigEndianUuid.ToByteArray());
            }

            var data = bigEndianUuid.ToByteArray();
            // A 16-bit UUID stored as bytes 0x18 0x0F becomes 0x0F 0x18.
            Array.Reverse(data);

            if (bigEndianUuid.BitCount == 32)
            {
                return new Uuid32(data);
            }
            else
            {
                return new Uuid16(data);
            }
        }

        /// <summary>
        /// Converts an LE UUID that the NoahLink Wireless uses to a raw BE UUID.
        /// </summary>
        /// <param name="noahlinkWirelessUuid">The LE UUID to convert.</param>
        /// <returns>The BE UUID.</returns>
        public static Uuid ConvertNoahLinkWirelessUuidToBigEndianUuid(this Nibelung2.Domain.Uuid noahlinkWirelessUuid)
        {
            if (noahlinkWirelessUuid.Is128Bit)
            {
                return new Uuid(noahlinkWirelessUuid.ToByteArray());
            }

            // Reversing a non-128-bit UUID again undoes the reversal done by the opposite
            // conversion.
            var data = noahlinkWirelessUuid.ToByteArray();
            Array.Reverse(data);

            return new Uuid(data);
        }
    }
}
