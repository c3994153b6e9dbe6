/*
 * Byte and generic array helpers: reading up to four bytes as a big-endian unsigned number,
 * decoding bytes as UTF-8 through the MemoryStream overload, zeroing an array in place, and making
 * a shallow copy into a new array of the same length.
 */
using System;
using System.IO;

namespace PRINOZO.Common.Extensions.System {
    public static class ArrayExtensions {
        public static uint ToUIntBigEndian(this byte[] array) {
            if(array.Length == 0 || array.Length > 4) {
                throw new ArgumentOutOfRangeException(nameof(array));
            }

            uint number = 0;

            for(var i = 0; i < array.Length; i++) {
                // Byte i is shifted left by 8 times its distance from the end, so {1, 2} gives (1
                // << 8) + 2 = 258.
                number += (uint)array[i] << ((array.Length - i - 1) * 8);
            }

            return number;
        }
        
        public static string Utf8ToString(this byte[] bytes) {
            using (var memoryStream = new MemoryStream(bytes)) {
                return memoryStream.Utf8ToString();
            }
        }

        public static void Clear<T>(this T[] array) {
            Array.Clear(array, 0, array.Length);
        }

        public static T[] QuickClone<T>(this T[] array) {
            array.ThrowIfNull(nameof(array));
            var result = new T[array.Length];
            Array.Copy(array, result, array.Length);
            return result;
        }
    }
}
