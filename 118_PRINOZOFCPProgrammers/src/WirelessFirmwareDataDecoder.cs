/*
 * Decodes unsigned integer fields from firmware data buffers. Fixed reads are done directly. The
 * Create methods return closures that capture the offset and bit layout, so a field decoder can be
 * stored and run on many buffers later.
 */
namespace PRINOZO.FCP.Programmers
{
    using System;
    using System.Diagnostics.Contracts;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.Common.Parameters.PhysicalDefinitions;

    public static class WirelessFirmwareDataDecoder
    {
        private static UnsignedIntegerBitIndexedDefinition _versionEncoding;

        /// <summary>
        /// Built once, on first access, through ThreadSafe.LazyInit: 8 bits at byte offset 0, with
        /// most significant bit index 7.
        /// </summary>
        public static UnsignedIntegerBitIndexedDefinition VersionEncoding => ThreadSafe.LazyInit(ref _versionEncoding, () => new UnsignedIntegerBitIndexedDefinition(0, mostSignificantBitIndex: 7, integerBits: 8));

        [Pure]
        public static uint GetVendorDataVersion(IRandomAccessBuffer bytes)
        {
            return VersionEncoding.DecodeValue(bytes);
        }

        [Pure]
        public static Func<IRandomAccessBuffer, object> CreateUInt32DecoderFunc(int byteOffset)
        {
            // Reads four bytes starting at byteOffset; the delegate type boxes the result to
            // object.
            return buf => buf.ReadWord(new AddressRange(byteOffset, 4, AddressUnit.Byte));
        }

        [Pure]
        public static Func<IRandomAccessBuffer, object> CreateBitIndexedUInt32DecoderFunc(int byteOffset, byte mostSignificantBitIndex, byte integerBits)
        {
            return buf => DecodeBitIndexedUInt32(byteOffset, mostSignificantBitIndex, integerBits, buf);
        }

        [Pure]
        public static uint DecodeBitIndexedUInt32(int byteOffset, byte mostSignificantBitIndex, byte integerBits, IRandomAccessBuffer buffer)
        {
            // A new definition is built on every call; the definition reads big-endian throughout this
            // class.
            return new UnsignedIntegerBitIndexedDefinition(byteOffset, mostSignificantBitIndex, integerBits).DecodeValue(buffer);
        }

        [Pure]
        public static int DecodeInt32(int byteOffset, byte mostSignificantBitIndex, byte integerBits, IRandomAccessBuffer buffer)
        {
            // Decodes as unsigned and then casts, so a narrow field is not sign-extended: an 8-bit
            // field holding 0xFF gives 255, not -1.
            return (int)new UnsignedIntegerBitIndexedDefinition(byteOffset, mostSignificantBitIndex, integerBits).DecodeValue(buffer);
        }
    }
}
