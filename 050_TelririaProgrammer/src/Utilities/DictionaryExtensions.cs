/*
 * Formats byte-array dictionaries for logs; a null value prints as empty hex, so {a: [0x01, 0xFF],
 * b: null} gives "{a: 01FF, b: }".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telriria.Programmer
{
    internal static class DictionaryExtensions
    {
        /// <summary>The entries as "{key: hex bytes, ...}", for log lines.</summary>
        public static string PrintDictionary(this IDictionary<string, byte[]> dictionary)
        {
            return "{" + string.Join(", ", dictionary.Select(entry => $"{entry.Key}: {Convert.ToHexString(entry.Value ?? Array.Empty<byte>())}")) + "}";
        }
    }
}
