/*
 * Holds a decoded memory-control state reply and can also build one. The reply is a length byte
 * counting the body bytes after it, then a flag byte, an Index byte and a TinnitusEnableBitmap
 * byte. FromBytes reads this layout into a tuple and sets each field past the declared length to
 * false or zero. The constructor copies the tuple into properties and keeps the consumed bytes for
 * GetBytes and ToString. ToBytes writes the same layout from field values, so its output decodes
 * back to those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using System;

    internal class UiGetMemoryControlStateV1Response : IUiGetMemoryControlStateV1Response
    {
        /// <summary>
        /// These are the input bytes from the length byte to the end of the declared body, without
        /// any trailing bytes returned as remainingBytes. For example, five input bytes with length
        /// 3 keep the first four, and an exact fit keeps the whole input segment.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        /// <summary>
        /// This is the length byte exactly as received, so it can be larger than the number of
        /// fields actually decoded.
        /// </summary>
        public byte Length { get; }
        /// <summary>
        /// The flags come from the second byte using bit values 1 for E2eAtrActive, 2 for
        /// AtrActive, 8 for AutoSwitchActive, 16 for DnnSeActive and 32 for DemoActive; the decoder
        /// never reads bit value 4.
        /// </summary>
        public bool E2eAtrActive { get; }
        public bool AtrActive { get; }
        public bool AutoSwitchActive { get; }
        public bool DnnSeActive { get; }
        public bool DemoActive { get; }
        public byte Index { get; }
        /// <summary>
        /// Copied directly from the fourth input byte, or zero when the length byte is below 3.
        /// </summary>
        public byte TinnitusEnableBitmap { get; }

        /// <summary>
        ///   initialize serializeable field values from byte array
        /// </summary>
        /// <param name="rawBytes"></param>
        /// <param name="remainingBytes"></param>
        public UiGetMemoryControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte Length, bool E2eAtrActive, bool AtrActive, bool AutoSwitchActive, bool DnnSeActive, bool DemoActive, byte Index, byte TinnitusEnableBitmap
                ) p = FromBytes(rawBytes, out remainingBytes);

            //save the bytes from the remaining bytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            Length = p.Length;
            E2eAtrActive = p.E2eAtrActive;
            AtrActive = p.AtrActive;
            AutoSwitchActive = p.AutoSwitchActive;
            DnnSeActive = p.DnnSeActive;
            DemoActive = p.DemoActive;
            Index = p.Index;
            TinnitusEnableBitmap = p.TinnitusEnableBitmap;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Index, nameof(Index), 0, 255);
        }

        /// <summary>
        ///   encode fields to new byte array.
        /// </summary>
        /// <returns>A byte-array filled including response data.</returns>
        public static IReadOnlyList<byte> ToBytes(bool e2eAtrActive, bool atrActive, bool autoSwitchActive, bool dnnSeActive, bool demoActive, byte index, byte tinnitusEnableBitmap)
        {
            List<byte> result = new List<byte>();
            // encode aid return bytes.

            // encode length
            byte aidReturnBytesLength = 3;
            // The length byte counts the three body bytes after it, not itself.
            result.Add(aidReturnBytesLength);


            // encode E2eAtrActive (bool)
            byte mask = 0;
            // The flags are ORed into one byte. For example, E2eAtrActive, AutoSwitchActive and
            // DemoActive give 1|8|32 = 41 (0x29), and bit value 4 stays clear.
            if (e2eAtrActive) mask = (byte)(mask | 1);

            // encode AtrActive (bool)
            if (atrActive) mask = (byte)(mask | 2);

            // encode AutoSwitchActive (bool)
            if (autoSwitchActive) mask = (byte)(mask | 8);

            // encode DnnSeActive (bool)
            if (dnnSeActive) mask = (byte)(mask | 16);

            // encode DemoActive (bool)
            if (demoActive) mask = (byte)(mask | 32);

            // Continuing the example with index 5 and bitmap 10, the output is [3, 0x29, 5, 0x0A].
            result.Add(mask);

            // encode Index
            result.AddRange(index.ToBigEndianBytes(1));

            // encode TinnitusEnableBitmap (byte)
            result.Add(tinnitusEnableBitmap);

            if (result.Count < aidReturnBytesLength)
            {
                result.AddRange(new byte[aidReturnBytesLength - result.Count]);
            }
            return result;
        }

        /// <summary>
        ///   decode aid return bytes from byte array.
        /// </summary>
        public static (byte Length, bool E2eAtrActive, bool AtrActive, bool AutoSwitchActive, bool DnnSeActive, bool DemoActive, byte Index, 
            byte TinnitusEnableBitmap) 
            FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // An empty segment has no length byte to read, so it is rejected before anything else.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), 
                    "Data contains less than the minimum number of bytes for UiGetMemoryControlStateV1");
            }

            byte length = bytes.Array[bytes.Offset];
            // The segment must hold the length byte plus the whole declared body. For example, [3,
            // 1, 2] claims three body bytes but carries two, so it throws.
            if (bytes.Count < (length + 1))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "The aid returned insufficient data for UiGetMemoryControlStateV1");
            }

            // decode E2eAtrActive field.
            bool e2eAtrActive = length >= 1 && ((bytes.Array[bytes.Offset + 1] & 1) != 0);
            // decode AtrActive field.
            bool atrActive = length >= 1 && ((bytes.Array[bytes.Offset + 1] & 2) != 0);
            // decode AutoSwitchActive field.
            bool autoSwitchActive = length >= 1 && ((bytes.Array[bytes.Offset + 1] & 8) != 0);
            // decode DnnSeActive field.
            bool dnnSeActive = length >= 1 && ((bytes.Array[bytes.Offset + 1] & 16) != 0);
            // decode DemoActive field.
            bool demoActive = length >= 1 && ((bytes.Array[bytes.Offset + 1] & 32) != 0);
            // decode Index field.
            byte index = length < 2 ? (byte)0 : bytes.Array[bytes.Offset + 2];
            // decode TinnitusEnableBitmap field.
            byte tinnitusEnableBitmap = length < 3 ? (byte)0 : bytes.Array[bytes.Offset + 3];
            // define remaining bytes.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            // Fields past the declared length take defaults: [2, 0x03, 7] decodes as E2eAtrActive
            // and AtrActive true, the other flags false, Index 7 and bitmap 0, and [0] gives all
            // false and zero. The remainder starts after 1 + length, so [3, 0x10, 1, 4, 0xAA]
            // leaves [0xAA], and an exact fit returns the shared empty array.
            return (length, e2eAtrActive, atrActive, autoSwitchActive, dnnSeActive, demoActive, index, 
                (tinnitusEnableBitmap)
            );
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("UiGetMemoryControlStateV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", E2eAtrActive: {E2eAtrActive}");
            sb.Append($", AtrActive: {AtrActive}");
            sb.Append($", AutoSwitchActive: {AutoSwitchActive}");
            sb.Append($", DnnSeActive: {DnnSeActive}");
            sb.Append($", DemoActive: {DemoActive}");
            sb.Append($", Index: {Index}");
            sb.Append($", TinnitusEnableBitmap: {TinnitusEnableBitmap}");
            // The hex dump covers only the consumed bytes, so trailing data from the same buffer
            // is not printed.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")})");
            return sb.ToString();
        }
        public IReadOnlyList<byte> GetBytes()
        {
            // This returns the stored segment, which still refers to the caller's array, so later
            // writes to that array show through.
            return _rawBytes;
        }
    }
}
