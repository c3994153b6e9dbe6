using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.Commands;
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Process a Slave Command.
    /// </summary>
    /// <seealso cref="ICanProcessSlaveCommand" />
    public class WirelessProcessSlaveCommand : ICanProcessSlaveCommand
    {
        /// <summary>
        /// The write with response command code.
        /// </summary>
        public static readonly byte WriteWithResponseCommandCode = 0xC2;

        /// <summary>
        /// The message command header length.
        /// </summary>
        private const byte MessageCommandHeaderLength = 1;

        /// <summary>
        /// The device exchange connection.
        /// </summary>
        [NeedsDependency]
        protected readonly IDeviceExchangeConnection DeviceExchangeConnection;

        /// <summary>
        /// The ssi buffer.
        /// </summary>
        [NeedsDependency]
        private readonly IProtocolBufferLengthTrait _ssiBuffer;

        /// <inheritdoc />
        public virtual byte[] ProcessSlaveCommand(byte[] formattedSlaveCommand, int resultSize) => ProcessSlaveCommandAsync(formattedSlaveCommand, resultSize).AwaitSynchronously();


        /// <inheritdoc />
        public Task<byte[]> ProcessSlaveCommandAsync(byte[] formattedSlaveCommand, int resultSize)
        {
            // One byte of the protocol buffer is reserved for the 0xC2 header, so longer commands
            // are rejected before any exchange.
            if (formattedSlaveCommand.Length > SlaveCommandBufferLength)
            {
                throw new InvalidOperationException("Specified slave command is too large.");
            }
            
            // The frame is the header followed by the command; for example { 0x19, 0x11 } becomes
            // { 0xC2, 0x19, 0x11 }.
            var command = new byte[formattedSlaveCommand.Length + MessageCommandHeaderLength];
            command[0] = WriteWithResponseCommandCode;
            Array.Copy(formattedSlaveCommand, 0, command, MessageCommandHeaderLength, formattedSlaveCommand.Length);

            // resultSize sets how many reply bytes are read; zero means no reply is expected.
            return DeviceExchangeConnection.ExchangeDataAsync(command, resultSize);
        }

        /// <summary>
        /// Gets the length of the slave command buffer.
        /// </summary>
        public int SlaveCommandBufferLength => _ssiBuffer.BufferByteCount - 1;
    }
}
