using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    /// <summary>
    /// Provides a readonly stream of bytes contained within a Zenrovio Piccoloesque ASCII encoded NVM (non volatile memory) asset (DE file - Data Element file).
    /// </summary>
    /// <remarks>
    /// Implements a subset of <see cref="Stream"/>
    /// </remarks>
    public sealed class ReadonlyChecksummedAsciiByteResourceConsumer : ICrc32ChecksumTracker, IDisposable
    {
        /// <summary>
        /// Gets number of ASCII characters within assets representing an NVM (non volatile memory) byte.
        /// </summary>
        private const int AsciiDeFileAssetCharacterCountPerNvmByte = 2;

        /// <summary>
        /// Gets number of ASCII characters within assets representing an NVM (non volatile memory) byte when the NVM data is stored in "data lines" - multiple NVM assets stored on the same line as ASCII characters, separated by spaces.
        /// </summary>
        private const int AsciiDeFileAssetCharacterCountPerNvmByteDataLine = 2 + 1 + 1;
        /// <summary>
        /// Reads the ASCII DE file. Each NVM byte is two hex characters followed by CR and LF.
        /// </summary>
        private readonly StreamReader _backingStream;

        /// <summary>
        /// True when the last byte is also followed by CR/LF, so every byte occupies exactly four
        /// characters.
        /// </summary>
        private readonly bool _assetFileHasCarriageReturnAndLineFeedInFinalLine;

        private readonly Crc32ChecksumTracker _checksumTracker = new Crc32ChecksumTracker();

        public ReadonlyChecksummedAsciiByteResourceConsumer(Stream backingStream)
        {
            // The length check below needs a seekable stream, because it reads Length.
            backingStream.ThrowIfNull(nameof(backingStream));

            if ((backingStream.Length % AsciiDeFileAssetCharacterCountPerNvmByte) != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(backingStream), $"The stream provided to {nameof(ReadonlyChecksummedAsciiByteResourceConsumer)} had a length which was not a multiple of {AsciiDeFileAssetCharacterCountPerNvmByte}, this is not a NVM asset stream.");
            }

            _backingStream = new StreamReader(backingStream);

            // With three bytes, a file ending in CR/LF is 12 characters (12 % 4 == 0). Without
            // that ending it is 10 characters, so 10 % 4 == 2.
            _assetFileHasCarriageReturnAndLineFeedInFinalLine = (backingStream.Length % AsciiDeFileAssetCharacterCountPerNvmByteDataLine) == 0;

            // Byte count: 12 / 4 = 3 with the trailing CR/LF, or 10 / 4 + 1 = 3 without it. The
            // division truncates the short final line, and + 1 adds it back.
            Length = (int)(backingStream.Length / AsciiDeFileAssetCharacterCountPerNvmByteDataLine) + (_assetFileHasCarriageReturnAndLineFeedInFinalLine ? 0 : 1);
        }

        /// <summary>
        /// Gets the length of this readonly NVM asset byte stream in bytes.
        /// </summary>
        /// <remarks>
        /// StreamReader.Length is not supported - this is the number of NVM data bytes, not the number of ASCII characters in the file.
        /// </remarks>
        public int Length { get; }

        /// <summary>
        /// Gets a current position of this readonly stream of NVM data bytes.
        /// </summary>
        public int Position { get; private set; }

        /// <inheritdoc />
        public int CurrentChecksum => _checksumTracker.CurrentChecksum;

        /// <inheritdoc />
        public int ChecksummedDataLength => _checksumTracker.ChecksummedDataLength;

        /// <summary>
        /// Reads the specified number of bytes from this byte stream asynchronously.
        /// </summary>
        /// <param name="buffer">Buffer to store readed bytes</param>
        /// <param name="offset">Offset in the buffer of readed bytes end</param>
        /// <param name="count">Number of bytes to read</param>
        /// <returns>Task for async monitoring</returns>
        /// <exception cref="ArgumentOutOfRangeException">When there are not enougth bytes left to read, or when requested bytes do not fit in buffer</exception>
        public async Task ReadBytesAsync(byte[] buffer, int offset, int count)
        {
            buffer.ThrowIfNull(nameof(buffer));
            offset.ThrowIfOutOfBounds(nameof(offset), lowerBound: 0, upperBound: buffer.Length - 1);
            count.ThrowIfOutOfBounds(nameof(count), lowerBound: 1, upperBound: buffer.Length);

            // Reads may not go past the final NVM byte. Position only advances, so the stream can
            // be read once, front to back.
            if ((Position + count) > Length)
            {
                throw new ArgumentOutOfRangeException(nameof(count), $"The provided count of bytes to read {count} exceeded the end of the stream. Position: {Position}, Length: {Length}");
            }

            if ((offset + count) > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(buffer), $"The provided buffer to read NVM asset data into was of length {buffer.Length}, less than the target offset + count of {offset + count}");
            }

            // Each requested byte consumes four characters from the file: two hex digits and the
            // line break. For example, count 3 reads 12 characters.
            int charactersToRead = (count * AsciiDeFileAssetCharacterCountPerNvmByteDataLine);

            // Only a read that ends exactly at Length touches the final line, which may be missing
            // its CR/LF.
            if ((Position + count) == Length)
            {    // For a final byte, if the asset file has no trailing CR/LF at the end of the file, only the two hex characters remain to be read.
                if (!_assetFileHasCarriageReturnAndLineFeedInFinalLine)
                {
                    charactersToRead -= 2;
                }
            }

            char[] characterBuffer = new char[charactersToRead];

            // The character buffer is sized for the full request; reading repeats until it is filled.
            int charactersRead = 0;
            while (charactersRead < charactersToRead)
            {
                int read = await _backingStream.ReadAsync(characterBuffer, charactersRead, charactersToRead - charactersRead).ConfigureAwait(continueOnCapturedContext: false);
                if (read == 0)
                {
                    throw new EndOfStreamException($"The NVM asset stream ended after {charactersRead} of {charactersToRead} characters. Position: {Position}, Length: {Length}");
                }

                charactersRead += read;
            }

            ConvertCharactersReadToBytesAndUpdateChecksum(characterBuffer, buffer, offset, count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ConvertCharactersReadToBytesAndUpdateChecksum(char[] inputAssetFileCharacters, byte[] convertedOutputBuffer, int outputBufferOffset, int nvmDataBytesToExtract)
        {
            // Each output byte i takes the hex pair at characters 4*i and 4*i+1 of the buffer. The
            // line-break characters are skipped.
            for (int convertedByteIndex = outputBufferOffset; convertedByteIndex < (outputBufferOffset + nvmDataBytesToExtract); convertedByteIndex++)
            {
                var assetAsciiByteRepresentationIndex = AsciiDeFileAssetCharacterCountPerNvmByteDataLine * (convertedByteIndex - outputBufferOffset);

                // The high nibble comes first, so "A5" becomes 0xA0 + 0x05 = 0xA5.
                convertedOutputBuffer[convertedByteIndex] = (byte)((inputAssetFileCharacters[assetAsciiByteRepresentationIndex].ParseHexCharacterAsByte() << 4) + inputAssetFileCharacters[assetAsciiByteRepresentationIndex + 1].ParseHexCharacterAsByte());
            }
            // The checksum covers the decoded bytes, not the ASCII text, in read order.
            AppendDataAndUpdateChecksum(convertedOutputBuffer, outputBufferOffset, nvmDataBytesToExtract);

            // Position advances only after decoding and checksumming succeed.
            Position += nvmDataBytesToExtract;
        }

        #region Streaming unsupported interfaces

        /// <inheritdoc />
        public int PrependDataAndUpdateChecksum(IReadOnlyList<byte> data)
        {
            // The checksum operations go straight to the inner tracker, so callers can mix
            // streamed data with extra bytes in one CRC.
            return _checksumTracker.PrependDataAndUpdateChecksum(data);
        }

        /// <inheritdoc />
        public int AppendDataAndUpdateChecksum(IReadOnlyCollection<byte> data)
        {
            return _checksumTracker.AppendDataAndUpdateChecksum(data);
        }

        /// <inheritdoc />
        public int AppendDataAndUpdateChecksum(IReadOnlyList<byte> data, int offset, int length)
        {
            return _checksumTracker.AppendDataAndUpdateChecksum(data, offset, length);
        }

        /// <inheritdoc />
        public int ConcatenateChecksums(int otherChecksum, int otherDataLength) => _checksumTracker.ConcatenateChecksums(otherChecksum, otherDataLength);

        #endregion

        public void Dispose()
        {
            // Disposing the reader also disposes the stream passed in, so the caller must not keep
            // using that stream.
            _backingStream.Dispose();
        }

        /// <summary>
        /// Clears only the checksum state; Position and the underlying stream are left unchanged.
        /// </summary>
        public void ResetChecksum() => ((ICrc32ChecksumTracker)_checksumTracker).ResetChecksum();
    }
}
