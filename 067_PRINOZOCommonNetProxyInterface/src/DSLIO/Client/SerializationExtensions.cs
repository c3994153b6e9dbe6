/*
 * Appends a list to a request buffer as an Int32 count followed by each item in BitConverter byte
 * order. A null list is written as count 0 with no items. For example, doubles [1.5, 2.0] add 4 +
 * 2×8 = 20 bytes.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.NetProxyInterface.DSLIO.Client
{
    internal static class SerializationExtensions
    {
        public static void SerializeDoubles(this List<byte> bytes, IReadOnlyList<double> items)
        {
            bytes.AddRange(BitConverter.GetBytes(items?.Count ?? 0));
            for (var i = 0; i < items?.Count; i++)
            {
                bytes.AddRange(BitConverter.GetBytes(items[i]));
            }
        }

        public static void SerializeInts(this List<byte> bytes, IReadOnlyList<int> items)
        {
            bytes.AddRange(BitConverter.GetBytes(items?.Count ?? 0));
            for (var i = 0; i < items?.Count; i++)
            {
                bytes.AddRange(BitConverter.GetBytes(items[i]));
            }
        }
    }
}
