/*
 * Drives the decryption module on Roxo devices in 16-bit words. Each segment is cut into chunks
 * that fit RAM_FFUBuffer. Each chunk is framed with a length word, a word address, a word count
 * and a trailing 16-bit checksum, then written, committed and run as a subprogram. The first frame
 * triggers InitModuleAsync, which uploads the module and sends the key-pointer frame. After every
 * run FFUStatus is read back: a key checksum failure on a frame with data leads to an empty
 * follow-up frame, and any other failure throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Parameters.Interfaces;
using static PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore.CfxAndRCoreFile;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule
{
    public class DecryptionModuleProcessorRoxo : DecryptionModuleProcessor
    {
        private readonly ushort[] _decryptionKeyPointers;
        private readonly IDigitalParameterAccess _parameterAccess;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Set once this instance has started the upload and key-pointer send; it is never cleared.
        /// </summary>
        private bool _uploaded;

        private static readonly ParameterIdentifier DecryptionBufferParameter = new ParameterIdentifier("RAM_FFUBuffer");
        /// <summary>
        /// The status the module leaves after each run, read as RoxoDecryptReturnCode.
        /// </summary>
        private static readonly ParameterIdentifier DecryptionResultParameter = new ParameterIdentifier("FFUStatus");

        public DecryptionModuleProcessorRoxo(
            string decryptionModuleFileContent,
            Format decryptionModuleFileFormat,
            ushort[] decryptionKeyPointers,
            IDigitalParameterAccess parameterAccess,
            Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties,
            ICategorizedLogger logger,
            ICallSubprogramCommand execCommand,
            IWriteDataCommand writeCommand,
            IRefreshStatusCommand refreshStatusCommand,
            IBusyStatus isBusyStatusCommand)
            : base(decryptionModuleFileContent, decryptionModuleFileFormat, memoryBankProperties, execCommand, writeCommand, refreshStatusCommand, isBusyStatusCommand)
        {
            // Null key pointers become an empty array. InitModuleAsync then sends it as an empty
            // frame, which gets address word 1.
            _decryptionKeyPointers = decryptionKeyPointers ?? new ushort[0];
            _parameterAccess = parameterAccess.ThrowIfNull(nameof(parameterAccess));
            _logger = logger;
        }

        public override async Task WriteAndDecryptAsync(IEnumerable<DecryptableBufferSegment> bufferSegments)
        {
            var currentSegment = 1;
            var segmentsAsCollection = bufferSegments.AsCollection();
            foreach (var bufferSegment in segmentsAsCollection)
            {
                _logger.Info(
                    "Writing encrypted buffer segment {0} of {1} to device.",
                    currentSegment++,
                    segmentsAsCollection.Count);

                // The segment bytes pass through ReverseEndianness with width 2 and are then
                // packed into 16-bit words. An odd byte length makes BlockCopy throw, because the
                // word array holds only Length/2 words.
                var bufferBytes = bufferSegment.Data.ReverseEndianness(2);
                var words = new ushort[bufferBytes.Length / 2];
                Buffer.BlockCopy(bufferBytes, 0, words, 0, bufferBytes.Length);

                await RoxoWriteAndDecryptUshortsAsync(
                        words,
                        bufferSegment.DecryptedByteCount,
                        bufferSegment.Location.ByteIndex).ConfigureAwait(false);
            }
        }

        private async Task RoxoWriteAndDecryptUshortsAsync(
            ushort[] dataWords,
            int decryptedByteCount,
            int destinationEepromByteAddress)
        {
            int writeBufferByteSize = _parameterAccess.ElementCount(DecryptionBufferParameter);
            // With a 64-byte buffer, maxWords is 64/2 - 4 = 28. Three header words, 28 data words
            // and one checksum word make 32 words, which exactly fills 64 bytes.
            var maxWords = writeBufferByteSize / 2 - 4;

            var currentWordIndex = 0;
            var currentEepromByteAddress = destinationEepromByteAddress;
            // As in the byte loop, the loop ends when the decrypted count is used up. For example,
            // 60 words with 100 decrypted bytes at 0x1000 send 28 words at 0x1000 declaring 56
            // bytes, then 28 words at 0x1038 declaring 44 bytes. After that the count is -12 and
            // the last 4 words are not sent.
            while (currentWordIndex < dataWords.Length && decryptedByteCount > 0)
            {
                var segmentWordCount = Math.Min(dataWords.Length - currentWordIndex, maxWords);
                var segmentByteCount = segmentWordCount * 2;

                var decryptedByteCountForSegment = Math.Min(segmentByteCount, decryptedByteCount);
                var segment = new ushort[segmentWordCount];
                Array.Copy(dataWords, currentWordIndex, segment, 0, segmentWordCount);

                await this.RoxoDecryptSegmentOfWordsAsync(segment, decryptedByteCountForSegment, currentEepromByteAddress)
                    .ConfigureAwait(false);

                currentWordIndex += segmentWordCount;
                decryptedByteCount -= segmentByteCount;
                currentEepromByteAddress += segmentByteCount;
            }
        }

        private async Task RoxoDecryptSegmentOfWordsAsync(ushort[] data, int decryptedByteCount, int? destinationEepromByteAddress)
        {
            // A byte address is halved to a word address, so 0x200 becomes 0x100. Without an
            // address, the word is 0 for a frame carrying data, which means the key pointers, and
            // 1 for an empty frame.
            var addressForProcessor = destinationEepromByteAddress.HasValue
                ? (ushort) (destinationEepromByteAddress / 2)
                : data.Any()
                    ? (ushort) 0
                    : (ushort) 1;

            // Each chunk's byte count is twice its word count, so only the last chunk of an odd
            // total can be odd. In that case this frame throws before it is sent.
            if (decryptedByteCount % 2 != 0)
            {
                throw new ArgumentException(FormattableString.Invariant($"Error writing decryption data: the decrypted byte count ({decryptedByteCount}) is not a multiple of the word size ({2})."), nameof(decryptedByteCount));
            }

            var wordCount = Convert.ToUInt16(decryptedByteCount / 2);

            // The frame holds three header words, then the data, then one checksum word, so it is
            // four words longer than the data.
            var wordBuffer = new ushort[data.Length + 4];

            wordBuffer[0] = Convert.ToUInt16(data.Length + 1);
            wordBuffer[1] = addressForProcessor;
            wordBuffer[2] = wordCount;

            Array.Copy(data, 0, wordBuffer, 3, data.Length);

            // The checksum adds word 1 through the last data word, leaving out the length word,
            // and keeps the low 16 bits. For example, data words 1 and 2 at byte address 0x10 with
            // 4 decrypted bytes give the frame [3, 8, 2, 1, 2, 13].
            var Chk = 0;
            for (var i = 1; i < wordBuffer.Length - 1; i++)
            {
                Chk += wordBuffer[i];
            }

            wordBuffer[wordBuffer.Length - 1] = (ushort) Chk;

            var byteBuffer = new byte[wordBuffer.Length * 2];
            Buffer.BlockCopy(wordBuffer, 0, byteBuffer, 0, byteBuffer.Length);

            // convert Protocol code for Big-endianness 
            var byteBufferBigEndian = byteBuffer.ReverseEndianness(2);

            // The flag is true when the frame has no data. That is the only kind of frame for
            // which a key checksum failure is not retried.
            await RoxoDecryptSegmentOfBytesAsync(byteBufferBigEndian, !data.Any()).ConfigureAwait(false);
        }

        private async Task RoxoDecryptSegmentOfBytesAsync(byte[] byteBufferBigEndian, bool sendingInternalDecryptionKeyPointers)
        {
            await this.InitModuleAsync().ConfigureAwait(false);

            // The frame is copied into a zero-filled array the size of RAM_FFUBuffer, so the whole
            // parameter is written.
            var bufferWithByteSize = new byte[_parameterAccess.ElementCount(DecryptionBufferParameter)];
            Array.Copy(byteBufferBigEndian, bufferWithByteSize, byteBufferBigEndian.Length);

            var decryptionInputData = new DigitalInstrumentValues
            {
                [DecryptionBufferParameter] = bufferWithByteSize
            };

            // The buffer is committed before the subprogram runs, so the module sees this frame.
            _parameterAccess.WriteValues(decryptionInputData, MirroredParameterOption.UpdateLocalValueIgnoreOnDevice, true);
            await _parameterAccess.CommitWritesAsync().ConfigureAwait(false);

            // The expected execution time grows by one millisecond per frame byte.
            await ExecuteSubprogramAsync(
                    expectedExecutionTime: TimeSpan.FromMilliseconds(byteBufferBigEndian.Length),
                    timeout: TimeSpan.FromSeconds(30),
                    timeBetweenCompletionChecks: TimeSpan.FromMilliseconds(50))
                .ConfigureAwait(false);

            // FFUStatus is refreshed from the device after the run and read as a
            // RoxoDecryptReturnCode.
            var result = await _parameterAccess.RefreshCachedValueAsync<RoxoDecryptReturnCode>(DecryptionResultParameter)
                .ConfigureAwait(false);

            // A key checksum failure on a frame with data sends one empty frame with address word
            // 1 and count 0; if that succeeds, this method returns normally. That empty frame has
            // the flag set, so any failure from it, including another key checksum failure,
            // throws.
            if (result == RoxoDecryptReturnCode.KeyChecksumFailure && !sendingInternalDecryptionKeyPointers)
            {
                await this.RoxoDecryptSegmentOfWordsAsync(new ushort[0], 0, default(int?)).ConfigureAwait(false);
            }
            else if (result != RoxoDecryptReturnCode.Success)
            {
                throw new InvalidOperationException($"Error running the decryption module on the device. Error code: {result}.");
            }
        }

        private async Task InitModuleAsync()
        {
            if (!_uploaded)
            {
                // The flag is set before the upload and the key-pointer frame. That frame
                // re-enters InitModuleAsync through RoxoDecryptSegmentOfBytesAsync, and the set
                // flag stops a second upload.
                _uploaded = true;

                await this.UploadModuleToDeviceAsync().ConfigureAwait(false);

                // The key pointers go out right after the upload as a frame with no address and
                // zero decrypted bytes. Its address word is 0, or 1 when there are no pointers.
                await this.RoxoDecryptSegmentOfWordsAsync(
                        this._decryptionKeyPointers,
                        decryptedByteCount: 0,
                        destinationEepromByteAddress: default(int?))
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Any status outside Success throws, except a key checksum failure on a frame with data.
        /// This covers Unrecognized and values that match no member.
        /// </summary>
        private enum RoxoDecryptReturnCode
        {
            Unrecognized = -1,
            Success = 0x0,
            CommChecksumFailure = 0x1,
            KeyChecksumFailure = 0x2
        }
    }
}
