/*
 * Sends encrypted segments through the decryption module as 32-bit words. Each segment is cut into
 * chunks that fit the RAM_FFUBuffer parameter. Each chunk gets a four-word header, is written into
 * that parameter and committed, and then the module runs as a subprogram. The first frame on an
 * instance uploads the module, and later frames reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Parameters.Interfaces;
using static PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore.CfxAndRCoreFile;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule
{
    /// <summary>
    /// Galteto1 variant: 32-bit words, byte addresses and byte counts, no checksum and no returned
    /// status.
    /// </summary>
    public class DecryptionModuleProcessorGalteto1 : DecryptionModuleProcessor
    {
        /// <summary>
        /// This device parameter carries each outgoing frame, and its element count sets the chunk
        /// size.
        /// </summary>
        private static readonly ParameterIdentifier DecryptionBufferParameter = new ParameterIdentifier("RAM_FFUBuffer");

        private readonly IDigitalParameterAccess _parameterAccess;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Set once this instance has started the module upload; it is never cleared, so the upload
        /// happens at most once per instance.
        /// </summary>
        private bool _uploaded;

        public DecryptionModuleProcessorGalteto1(
            string decryptionModuleFileContent,
            Format decryptionModuleFileFormat,
            IDigitalParameterAccess parameterAccess,
            Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties,
            ICategorizedLogger logger,
            ICallSubprogramCommand execCommand,
            IWriteDataCommand writeCommand,
            IRefreshStatusCommand refreshStatusCommand,
            IBusyStatus isBusyStatusCommand)
            : base(decryptionModuleFileContent, decryptionModuleFileFormat, memoryBankProperties, execCommand, writeCommand, refreshStatusCommand, isBusyStatusCommand)
        {
            _logger = logger;
            _parameterAccess = parameterAccess.ThrowIfNull(nameof(parameterAccess));
        }

        public override async Task WriteAndDecryptAsync(IEnumerable<DecryptableBufferSegment> bufferSegments)
        {
            // The counter only numbers segments from 1 for the log line.
            var currentSegment = 1;
            var totalSegments = bufferSegments.Count();
            foreach (var bufferSegment in bufferSegments)
            {
                this._logger.Info(
                    "Writing encrypted buffer segment {0} of {1} to device.",
                    currentSegment++,
                    totalSegments);

                // The segment bytes pass through ReverseEndianness with width 4 and are then
                // packed into 32-bit words. A byte length not divisible by 4 makes BlockCopy
                // throw, because the word array holds only Length/4 words.
                var bufferBytes = bufferSegment.Data.ReverseEndianness(4);
                var words = new uint[bufferBytes.Length / 4];
                Buffer.BlockCopy(bufferBytes, 0, words, 0, bufferBytes.Length);

                // The segment's DecryptedByteCount becomes the decrypted total, and the byte index
                // of its location becomes the start address.
                await this.WriteAndDecryptUintsAsync(
                        words,
                        bufferSegment.DecryptedByteCount,
                        bufferSegment.Location.ByteIndex).ConfigureAwait(false);
            }
        }

        private async Task WriteAndDecryptUintsAsync(
            uint[] dataWords,
            int decryptedByteCount,
            int destinationEepromByteAddress)
        {
            // With a 64-byte buffer, maxWords is 64/4 - 4 = 12. The four header words plus 12 data
            // words make 16 words, which exactly fills the 64 bytes.
            var writeBufferByteSize = this._parameterAccess.ElementCount(DecryptionBufferParameter);
            var maxWords = writeBufferByteSize / 4 - 4;

            var currentWordIndex = 0;
            var currentEepromByteAddress = destinationEepromByteAddress;
            // The remaining decrypted count falls by the full chunk size, so the loop stops once
            // it reaches zero or below. For example, 30 words with 100 decrypted bytes in 12-word
            // chunks send 48, 48 and then 6 words, and the last chunk declares min(24, 4) = 4
            // decrypted bytes.
            while (currentWordIndex < dataWords.Length && decryptedByteCount > 0)
            {
                var segmentWordCount = Math.Min(dataWords.Length - currentWordIndex, maxWords);
                var segmentByteCount = segmentWordCount * 4;

                var decryptedByteCountForSegment = Math.Min(segmentByteCount, decryptedByteCount);
                var segment = new uint[segmentWordCount];
                Array.Copy(dataWords, currentWordIndex, segment, 0, segmentWordCount);

                await this.DecryptSegmentOfWordsAsync(segment, decryptedByteCountForSegment, currentEepromByteAddress)
                    .ConfigureAwait(false);

                currentWordIndex += segmentWordCount;
                decryptedByteCount -= segmentByteCount;
                // The address advances in bytes, matching the byte addresses this variant puts in
                // the header.
                currentEepromByteAddress += segmentByteCount;
            }
        }

        private async Task DecryptSegmentOfWordsAsync(uint[] data, int decryptedByteCount, int destinationEepromByteAddress)
        {
            // Word 0 holds the data length plus one word, in bytes. Word 1 holds the byte address
            // and word 2 the decrypted byte count. Word 3 stays zero, and data starts at word 4.
            // For example, two data words at 0x100 with 8 bytes give [12, 0x100, 8, 0, d0, d1].
            var wordBuffer = new uint[data.Length + 4];

            wordBuffer[0] = Convert.ToUInt32((data.Length + 1) * 4);
            wordBuffer[1] = Convert.ToUInt32(destinationEepromByteAddress);
            wordBuffer[2] = Convert.ToUInt32(decryptedByteCount);

            Array.Copy(data, 0, wordBuffer, 4, data.Length);

            var byteBuffer = new byte[wordBuffer.Length * 4];
            Buffer.BlockCopy(wordBuffer, 0, byteBuffer, 0, byteBuffer.Length);

            // convert firmware code for Big-endianness 
            var byteBufferBigEndian = byteBuffer.ReverseEndianness(4);

            await this.DecryptSegmentOfBytesAsync(byteBufferBigEndian, data.Any()).ConfigureAwait(false);
        }

        private async Task DecryptSegmentOfBytesAsync(byte[] byteBufferBigEndian, bool sendingDecryptionKeyPointers)
        {
            await this.InitModuleAsync().ConfigureAwait(false);

            // The frame is copied into a zero-filled array the full size of RAM_FFUBuffer, so
            // bytes after the frame are written as zero. A frame longer than the buffer would make
            // Array.Copy throw.
            var bufferWithByteSize = new byte[this._parameterAccess.ElementCount(DecryptionBufferParameter)];
            Array.Copy(byteBufferBigEndian, bufferWithByteSize, byteBufferBigEndian.Length);

            var decryptionInputData = new DigitalInstrumentValues
            {
                [DecryptionBufferParameter] = bufferWithByteSize
            };

            // The buffer write is committed before the subprogram starts, so the module runs only
            // after the frame has been sent.
            this._parameterAccess.WriteValues(decryptionInputData, MirroredParameterOption.UpdateLocalValueIgnoreOnDevice, true);
            await this._parameterAccess.CommitWritesAsync().ConfigureAwait(false);

            // The expected time is one millisecond per frame byte, for example 64 ms for a 64-byte
            // frame. Completion is polled every 50 ms for up to 30 s.
            await this.ExecuteSubprogramAsync(
                    expectedExecutionTime: TimeSpan.FromMilliseconds(byteBufferBigEndian.Length),
                    timeout: TimeSpan.FromSeconds(30),
                    timeBetweenCompletionChecks: TimeSpan.FromMilliseconds(50))
                .ConfigureAwait(false);
        }

        private async Task InitModuleAsync()
        {
            if (!this._uploaded)
            {
                // The flag is set before the upload, so frames sent later by this instance skip
                // the upload.
                this._uploaded = true;

                await this.UploadModuleToDeviceAsync().ConfigureAwait(false);
            }
        }
    }
}
