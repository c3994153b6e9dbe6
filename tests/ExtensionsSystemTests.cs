/*
 * Calls the byte and text extension methods with small fixed inputs and checks exact results and
 * the exception type on bad input: hex parsing and printing, byte order of words and packet
 * fields, UTF-8 truncation and single-bit indices. The last test reads through ChunkedStream,
 * which hands out at most four bytes a call, so the readers must keep reading until the stream
 * reports its end.
 */
using System.Text;
using PRINOZO.Common.Extensions.System;
using Xunit;

namespace ProFit.Tests.ExtensionsSystem
{
    /// <summary>
    /// The byte and text conversions the device protocols build their packets with.
    /// </summary>
    public class ExtensionsSystemTests
    {
        [Fact]
        public void HexTextAndBytesConvertBothWays()
        {
            // Lowercase "ff" parses as 0xFF; the '-' argument is the separator between the pairs.
            var bytes = "0A-ff-10".GetBytesFromHexString('-');

            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x10 }, bytes);
            Assert.Equal("0A FF 10", bytes.ToHexString());
            // An odd digit count and a non-hex digit each throw FormatException.
            Assert.Throws<FormatException>(() => "0A1".GetBytesFromHexString());
            Assert.Throws<FormatException>(() => "0G".GetBytesFromHexString());
        }

        [Fact]
        public void WordsAreWrittenAndReadInTheRequestedByteOrder()
        {
            // Only the low three bytes are kept, most significant first, so the 0x01 byte is
            // dropped.
            Assert.Equal(new byte[] { 0x02, 0x03, 0x04 }, 0x01020304u.To24BitBigEndianInt());
            Assert.Equal(new byte[] { 0x04, 0x03 }, 0x01020304u.ToLittleEndianBytes(2));
            // Each two-byte word is swapped; a length of three is not a whole number of words and
            // throws.
            Assert.Equal(new byte[] { 0x02, 0x01, 0x04, 0x03 }, new byte[] { 1, 2, 3, 4 }.ReverseEndianness(2));
            Assert.Throws<ArgumentException>(() => new byte[] { 1, 2, 3 }.ReverseEndianness(2));

            IReadOnlyList<byte> packet = new byte[] { 0x00, 0x12, 0x34 };
            // Without an explicit order the protocols' fields are big-endian.
            Assert.Equal(0x1234, packet.GetUInt16(1));
            Assert.Equal(0x3412, packet.GetUInt16(1, false));
            Assert.Equal(0x12, ((ushort)0x1234).HighByte());
        }

        [Fact]
        public void TextIsCutWithinTheByteBudgetWithoutSplittingCharacters()
        {
            // "ü" takes two bytes in UTF-8, so three bytes hold "ab" and not half of it.
            Assert.Equal("ab", "abüc".TruncateToMaxBytes(3, Encoding.UTF8));
            Assert.Equal("abü", "abüc".TruncateToMaxBytes(4, Encoding.UTF8));
            // The emoji takes four UTF-8 bytes, five with "a", so only "a" fits.
            Assert.Equal("a", "a\U0001F600".TruncateToMaxBytes(4, Encoding.UTF8));
        }

        [Fact]
        public void OnlyASingleSetBitHasAnIndex()
        {
            Assert.Equal(11, 2048UL.GetSingleNonZeroBitIndex());
            Assert.Null(0UL.GetSingleNonZeroBitIndex());
            // 3 has two bits set, so like zero it has no single index.
            Assert.Null(3UL.GetSingleNonZeroBitIndex());
        }

        [Fact]
        public async Task AStreamThatHandsOutPartialChunksIsReadToItsEnd()
        {
            var data = Enumerable.Range(0, 10).Select(i => (byte)i).ToArray();

            Assert.Equal(data, new ChunkedStream(data).ReadAllBytes());
            Assert.Equal(data, await new ChunkedStream(data).ReadAllBytesAsync());
        }

        /// <summary>A stream that, like a pipe or a socket, returns at most four bytes a read.</summary>
        private sealed class ChunkedStream : MemoryStream
        {
            public ChunkedStream(byte[] data) : base(data)
            {
            }

            /// <summary>
            /// A ten-byte read gets 4, 4 and 2 bytes, then 0 at the end.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 4));

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
                Task.FromResult(Read(buffer, offset, count));
        }
    }
}
