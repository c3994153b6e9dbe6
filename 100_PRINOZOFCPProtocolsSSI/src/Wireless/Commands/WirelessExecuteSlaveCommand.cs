using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.Commands;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Execute a Slave Command
    /// </summary>
    /// <seealso cref="ICanExecuteSlaveCommand" />
    public class WirelessExecuteSlaveCommand : ICanExecuteSlaveCommand
    {
        /// <summary>
        /// The write with status command code.
        /// </summary>
        public static readonly byte WriteWithStatusCommandCode = 0xC3;

        /// <summary>
        /// The message command header length.
        /// </summary>
        private const byte MessageCommandHeaderLength = 1;

        /// <summary>
        /// The device exchange connection.
        /// </summary>
        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        /// <summary>
        /// The processor.
        /// </summary>
        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _processor;

        /// <summary>
        /// The status.
        /// </summary>
        [NeedsDependency]
        private readonly IStatusBuffer _status;

        /// <summary>
        /// The write error occurred status.
        /// </summary>
        [NeedsDependency]
        private readonly IHasWriteErrorOccurredStatus _hasWriteErrorOccurredStatus;

        /// <summary>
        /// The ssi buffer.
        /// </summary>
        [NeedsDependency]
        private readonly IProtocolBufferLengthTrait _ssiBuffer;

        /// <inheritdoc />
        public void ExecuteSlaveCommand(byte[] formattedSlaveCommand, bool expectResponse = true)
        {
            ExecuteSlaveCommandAsync(formattedSlaveCommand, expectResponse).AwaitSynchronously();
        }

        /// <inheritdoc />
        public async Task ExecuteSlaveCommandAsync(byte[] formattedSlaveCommand, bool expectResponse = true)
        {
            // One byte of the protocol buffer is reserved for the header, so the payload may be at
            // most BufferByteCount minus 1.
            if (formattedSlaveCommand.Length > SlaveCommandBufferLength)
            {
                throw new InvalidOperationException("Specified slave command is too large.");
            }

            // The 0xC3 header byte is prepended to the slave command.
            var command = new byte[formattedSlaveCommand.Length + MessageCommandHeaderLength];
            command[0] = WriteWithStatusCommandCode;
            Array.Copy(formattedSlaveCommand, 0, command, MessageCommandHeaderLength, formattedSlaveCommand.Length);

            if (expectResponse)
            {
                // Two reply bytes are read and stored as the status, then checked for a write
                // error.
                var response = await _connection.ExchangeDataAsync(command, 2).ConfigureAwait(false);
                _status.SetBufferState(response);
                _hasWriteErrorOccurredStatus.ThrowIfWriteErrorOccurred();
            }
            else
            {
                // Without a response, the raw command goes through the processor, which adds its
                // own 0xC2 header instead of 0xC3.
                await _processor.ProcessSlaveCommandAsync(formattedSlaveCommand, 0).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the length of the slave command buffer.
        /// </summary>
        public int SlaveCommandBufferLength => _ssiBuffer.BufferByteCount - 1;
    }
}
