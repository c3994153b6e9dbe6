/*
 * Wraps a formatted slave command in a write-message frame and sends it over the exchange
 * connection. It optionally follows with an execute byte, then waits for the busy flag to clear
 * and checks the write-error and checksum status flags. Processing commands then fetch the result
 * with a read-setup frame aimed at the general-purpose buffer. When SSI checksums are supported,
 * both frames carry header and data checksums from ChecksumGenerator.Common, and the reply's data
 * checksum is verified. The write, wait and read steps run as one task on the device queue. The
 * general-purpose buffer helpers exchange directly, without the queue or any status checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using static System.FormattableString;

namespace PRINOZO.FCP.Protocols.Commands.Implementations {

    public class ControlStructureCommandExecution : ICanExecuteSlaveCommand, ICanProcessSlaveCommand, IGeneralPurposeBufferExchange, IGeneralPurposeBufferReader {
        /// <summary>
        /// Frame overhead counts the header plus any trailing data checksum. With checksums that is
        /// code, two fixed bytes, length (2) and header checksum (2), which makes 7, plus a 2-byte
        /// data checksum, for 9 in all. Without checksums only the 3-byte prefix is added.
        /// </summary>
        private const byte MessageCommandHeaderWithChecksumLength = 9;
        private const byte MessageCommandHeaderLength = 3;
        public static readonly byte ReadSetupCommandCode = 0x01;
        public static readonly byte WriteMessageCommandCode = 0x02;
        public static readonly byte ReadSetupChecksumCommandCode = 0x51;
        public static readonly byte WriteMessageChecksumCommandCode = 0x52;
        public static readonly byte ExecuteCommandCode = 0x03;

        private readonly byte[] _writePrefix;
        private readonly byte[] _writeWithChecksumPrefix;
        private readonly byte[] _executeCommand;

        private readonly byte[] _readSetupToGeneralPurpose;
        private readonly byte[] _readSetupWithChecksumToGeneralPurpose;

        [NeedsDependency]
        protected IDeviceExchangeConnection Connection;
        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;
        [NeedsDependency]
        private readonly Protocols.BufferLength.IProtocolBufferLengthTrait _ssiBuffer;
        [NeedsDependency]
        private readonly IBusyStatus _busyStatus;
        [NeedsDependency]
        private readonly IRefreshStatusCommand _status;
        [NeedsDependency]
        private readonly IHeaderChecksumInvalidStatus _headerChecksumInvalidStatus;
        [NeedsDependency]
        private readonly IDataChecksumInvalidStatus _dataChecksumInvalidStatus;
        [NeedsDependency]
        private readonly IHasWriteErrorOccurredStatus _hasWriteErrorOccurredStatus;
        [NeedsDependency]
        private readonly ISupportSsiChecksum _checksumSupport;

        private readonly bool _requiresManualExecute;
        private readonly TimeSpan _deviceBusyTimeout;

        /// <summary>
        /// With isAutoExecEnabled false, every write is followed by a separate execute byte. The
        /// offset defaults to 12 and the busy timeout to 10 seconds.
        /// </summary>
        public ControlStructureCommandExecution(bool isAutoExecEnabled, ushort ssiGeneralPurposeBufferOffset = 12, byte deviceBusyTimeoutSeconds = 10) {
            _requiresManualExecute = !isAutoExecEnabled;
            // This must be assigned before the read-setup prefixes below, because they are built
            // from this property.
            GeneralPurposeBufferOffsetInBytes = ssiGeneralPurposeBufferOffset;
            _deviceBusyTimeout = TimeSpan.FromSeconds(deviceBusyTimeoutSeconds);

            // The two bytes after the code always hold 2, sent high byte first (0x00, 0x02),
            // whatever the command. The real command length appears only in the checksum frame.
            _writePrefix = new[] { WriteMessageCommandCode, ((ushort)2).HighByte(), ((ushort)2).LowByte() };
            _writeWithChecksumPrefix = new[] { WriteMessageChecksumCommandCode, ((ushort)2).HighByte(), ((ushort)2).LowByte() };
            _executeCommand = new[] { ExecuteCommandCode };

            // The general-purpose offset is sent big-endian, so the default 12 gives 0x01, 0x00,
            // 0x0C.
            _readSetupToGeneralPurpose = new[] { ReadSetupCommandCode, GeneralPurposeBufferOffsetInBytes.HighByte(), GeneralPurposeBufferOffsetInBytes.LowByte() };
            _readSetupWithChecksumToGeneralPurpose = new[] { ReadSetupChecksumCommandCode, GeneralPurposeBufferOffsetInBytes.HighByte(), GeneralPurposeBufferOffsetInBytes.LowByte() };
        }

        /// <summary>
        /// This is the largest slave command that fits once framed. For example, a 64-byte buffer
        /// with checksums gives 64 - 9 = 55, and 3 + 2 + 2 + 55 + 2 = 64 bytes on the wire.
        /// </summary>
        public int SlaveCommandBufferLength => _ssiBuffer.BufferByteCount - (_checksumSupport.IsSsiChecksumSupported ? MessageCommandHeaderWithChecksumLength : MessageCommandHeaderLength);

        public ushort GeneralPurposeBufferOffsetInBytes { get; }

        public void ExecuteSlaveCommand(byte[] formattedSlaveCommand, bool expectResponse = true) {
            ExecuteSlaveCommandAsync(formattedSlaveCommand, expectResponse).AwaitSynchronously();
        }

        public Task ExecuteSlaveCommandAsync(byte[] formattedSlaveCommand, bool expectResponse = true) {
            var formattedMessageCommand = CreateMessageCommandBuffer(formattedSlaveCommand);
            // The size check runs before anything is queued, so an oversize command throws
            // straight from this call rather than through the returned task.
            if (formattedMessageCommand.Length > _ssiBuffer.BufferByteCount)
                throw new InvalidOperationException("Specified slave command is too large.");

            // Keep queued on the timing queue since we try to monitor the device status
            // for the E284s with this implementation.
            return _deviceQueue.RunTaskAsync(() => {
                // Send a Write Setup to request a write on the device
                Connection.ExchangeData(formattedMessageCommand, 0);

                // The execute byte must follow the write frame; without it, a device with
                // auto-exec disabled would not run the command.
                if (_requiresManualExecute)
                    Connection.ExchangeData(_executeCommand, 0);

                //Will the command require a response?
                if (expectResponse) {
                    // ... then wait until the Busy Flag clears.
                    _status.WaitForNotBusy(_busyStatus, _deviceBusyTimeout, _deviceQueue);
                    // A write error is reported before any checksum flag is examined. When
                    // expectResponse is false, none of these checks run, and the task completes
                    // right after sending.
                    _hasWriteErrorOccurredStatus.ThrowIfWriteErrorOccurred();

                    // The checksum status flags are consulted only in checksum mode; otherwise the
                    // device's busy and write-error status are the only checks.
                    if (_checksumSupport.IsSsiChecksumSupported) {
                        // Check the status and throw if there's an error.
                        if (_headerChecksumInvalidStatus.IsInvalid)
                            throw new ChecksumException("Write Header checksum failed.");

                        if (_dataChecksumInvalidStatus.IsInvalid) 
                            throw new ChecksumException("Write data checksum failed.");
                    }
                }
            });
        }

        public byte[] ProcessSlaveCommand(byte[] formattedSlaveCommand, int resultSize) {
            return ProcessSlaveCommandAsync(formattedSlaveCommand, resultSize).AwaitSynchronously();
        }

        public Task<byte[]> ProcessSlaveCommandAsync(byte[] formattedSlaveCommand, int resultSize) {
            var formattedMessageCommand = CreateMessageCommandBuffer(formattedSlaveCommand);
            if (formattedMessageCommand.Length > _ssiBuffer.BufferByteCount)
                throw new InvalidOperationException("Specified slave command is too large.");
            // The result size is compared with the full buffer byte count, even though the
            // checksum read below asks for resultSize + 2 bytes.
            if (resultSize > _ssiBuffer.BufferByteCount)
                throw new InvalidOperationException("Specified result size if too large.");

            // Keep queued on the timing queue since we try to monitor the device status
            // for the E284s with this implementation.
            return _deviceQueue.RunTaskAsync(() => {
                // Send a Write Setup to request a write on the device
                Connection.ExchangeData(formattedMessageCommand, 0);

                if (_requiresManualExecute)
                    Connection.ExchangeData(_executeCommand, 0);

                // ... then wait until the Busy Flag clears.
                _status.WaitForNotBusy(_busyStatus, _deviceBusyTimeout, _deviceQueue);
                _hasWriteErrorOccurredStatus.ThrowIfWriteErrorOccurred();

                byte[] resultBytes;
                // In checksum mode the read-setup frame is code, offset (2), result length (2),
                // then a checksum of those five bytes (2), making 7 bytes in all.
                if (_checksumSupport.IsSsiChecksumSupported) {
                    // Check the status and throw if there's an error.
                    if (_headerChecksumInvalidStatus.IsInvalid)
                        throw new ChecksumException("Write Header checksum failed.");

                    if (_dataChecksumInvalidStatus.IsInvalid)
                        throw new ChecksumException("Write data checksum failed.");

                    // Send a Read Setup to request the device's result.

                    //Formulate the command with checksum
                    var readSetupWIthChecksum = new List<byte>(_readSetupWithChecksumToGeneralPurpose);

                    //Add result length to the command
                    var resultLength = (ushort)resultSize;
                    readSetupWIthChecksum.Add(resultLength.HighByte());
                    readSetupWIthChecksum.Add(resultLength.LowByte());

                    var readSetupChecksum = (short)ChecksumGenerator.Common.GenerateChecksum(readSetupWIthChecksum);
                    readSetupWIthChecksum.Add(readSetupChecksum.HighByte()); //Add the checksum
                    readSetupWIthChecksum.Add(readSetupChecksum.LowByte());

                    // The reply is the result followed by a 2-byte data checksum. Status is
                    // refreshed afterwards so the header checksum flag reflects this read frame,
                    // not the earlier write.
                    var reply = Connection.ExchangeData(readSetupWIthChecksum.ToArray(), resultSize + 2);
                    _status.RefreshStatus();

                    //Checks for checksum errors
                    if (_headerChecksumInvalidStatus.IsInvalid) {
                        throw new ChecksumException("Read Header checksum failed.");
                    }

                    //Get variable length result
                    resultBytes = new byte[resultSize];
                    Buffer.BlockCopy(reply, 0, resultBytes, 0, resultSize);
                    // The trailing checksum is big-endian; reply bytes 0x12, 0x34 give 0x1234. It
                    // is compared with the checksum of the result bytes alone, truncated to 16
                    // bits.
                    var inRep = (ushort) ((reply[resultSize] << 8) | reply[resultSize + 1]);
                    var calc = (ushort) ChecksumGenerator.Common.GenerateChecksum(resultBytes);
                    if (calc != inRep) {
                        throw new ChecksumException(Invariant($"Read data checksum failed.{Environment.NewLine}Expected:{calc} Received:{inRep}"));
                    }

                } else {
                    // Without checksums the 3-byte read-setup carries no length field; the
                    // requested length goes only to ExchangeData.
                    resultBytes = Connection.ExchangeData(_readSetupToGeneralPurpose, resultSize);
                }

                return resultBytes;
            });
        }

        public byte[] ExchangeFromGeneralPurposeBuffer(byte[] formattedCommand, int resultSize) {
            return ExchangeFromGeneralPurposeBufferAsync(formattedCommand, resultSize).AwaitSynchronously();
        }

        /// <summary>
        /// The command is sent exactly as given, with no framing, execute byte, queueing or busy
        /// wait. The result is then read from the fixed general-purpose offset.
        /// </summary>
        public virtual async Task<byte[]> ExchangeFromGeneralPurposeBufferAsync(byte[] formattedCommand, int resultSize) {
            await Connection.ExchangeDataAsync(formattedCommand, 0).ConfigureAwait(false);
            return await Connection.ExchangeDataAsync(_readSetupToGeneralPurpose, resultSize).ConfigureAwait(false);
        }

        public byte[] ReadFromGeneralPurposeBuffer(ushort offsetInBytes, int lengthInBytes) {
            return ReadFromGeneralPurposeBufferAsync(offsetInBytes, lengthInBytes).AwaitSynchronously();
        }

        public async Task<byte[]> ReadFromGeneralPurposeBufferAsync(ushort offsetInBytes, int lengthInBytes) {
            // The offset is relative to the general-purpose buffer, and the sum is truncated to 16
            // bits. For example, 12 + 4 reads from device offset 16.
            var offset = (ushort)(GeneralPurposeBufferOffsetInBytes + offsetInBytes);
            var command = new[] { ReadSetupCommandCode, offset.HighByte(), offset.LowByte() };
            return await Connection.ExchangeDataAsync(command, lengthInBytes).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the write frame. With checksums, a 4-byte command becomes 3 prefix bytes, 2
        /// length, 2 header checksum, 4 data and 2 data checksum bytes, making 13 in all. Without
        /// checksums it is the 3-byte prefix plus the 4 bytes, making 7.
        /// </summary>
        private byte[] CreateMessageCommandBuffer(byte[] formattedSlaveCommand) {
            byte[] formattedMessageCommand;
            if (_checksumSupport.IsSsiChecksumSupported) {
                var writeSetupWithChecksum = new List<byte>(_writeWithChecksumPrefix);
                
                //Add command length to the command
                var commandLength = (ushort)formattedSlaveCommand.Length;
                writeSetupWithChecksum.Add(commandLength.HighByte());
                writeSetupWithChecksum.Add(commandLength.LowByte());

                // The header checksum covers the five bytes before it. Casting to short keeps the
                // low 16 bits, which are appended high byte first.
                var checksum = (short)ChecksumGenerator.Common.GenerateChecksum(writeSetupWithChecksum);
                writeSetupWithChecksum.Add(checksum.HighByte()); //Add the checksum
                writeSetupWithChecksum.Add(checksum.LowByte());

                // The data checksum covers only the slave command bytes and goes after them.
                var checksum2 = (short)ChecksumGenerator.Common.GenerateChecksum(formattedSlaveCommand);
                var checksumN = new[] {
                    checksum2.HighByte(),
                    checksum2.LowByte()
                };
                
                formattedMessageCommand = writeSetupWithChecksum.Concat(formattedSlaveCommand).Concat(checksumN).ToArray();
            }
            else {
                formattedMessageCommand = _writePrefix.Concat(formattedSlaveCommand).ToArray();
            }

            return formattedMessageCommand;
        }
    }
}
