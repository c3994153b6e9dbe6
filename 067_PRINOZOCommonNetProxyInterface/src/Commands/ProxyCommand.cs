/*
 * Builds one request for the helper pipe as a byte list: a 2-byte command id, an optional 4-byte
 * instance id, then any payload added afterwards, all in BitConverter's machine byte order. Send
 * and SendAsync write the whole buffer, then read a single status byte back and turn a reported
 * remote exception into a thrown one. The WithoutResponse variants only write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PRINOZO.Common.NetProxyInterface.Exceptions;

namespace PRINOZO.Common.NetProxyInterface.Commands
{
    internal class ProxyCommand
    {
        public ProxyCommandId CommandId { get; }

        private readonly List<byte> _commandBytes = new List<byte>();

        /// <summary>
        /// A null instanceId adds no bytes, so global commands start with only the 2-byte id. For
        /// example, Initialize with a process id and a log level is 2 + 4 + 1 = 7 bytes.
        /// </summary>
        public ProxyCommand(ProxyCommandId commandId, uint? instanceId)
        {
            CommandId = commandId;
            _commandBytes.AddRange(BitConverter.GetBytes((ushort)commandId));
            if (instanceId.HasValue)
            {
                _commandBytes.AddRange(BitConverter.GetBytes(instanceId.Value));
            }
        }

        public void AddRange(byte[] bytes)
        {
            _commandBytes.AddRange(bytes);
        }

        public void Add(byte b)
        {
            _commandBytes.Add(b);
        }

        public void Send(Stream stream)
        {
            stream.Write(_commandBytes.ToArray(), 0, _commandBytes.Count);
            // A status byte of 0 means success. 0xFF is followed by an Int32 length and that many
            // bytes of serialized exception. ReadByte's -1 at end of stream, or any other value,
            // counts as an invalid stream state.
            var expectedException = stream.ReadByte();
            if (expectedException == 0)
            {
                return;
            }

            if (expectedException == 0xFF)
            {
                var serializedExceptionLength = stream.ReadInt32(CommandId);
                using (var memoryStream = new MemoryStream(stream.ReadAndVerifyBytes(CommandId, serializedExceptionLength)))
                {
                    // A deserialized exception is rethrown as it is; when deserialization yields
                    // null, a DotNetProxyException reports the failure instead.
                    var exception = ExceptionSerializer.DeserializeExceptionFromStream(memoryStream, CommandId);
                    if (exception != null)
                    {
                        throw exception;
                    }
                }

                throw new DotNetProxyException(CommandId, "Exception was thrown but not serialized properly.");
            }

            throw new DotNetProxyException(CommandId, "Stream is in an invalid state.");
        }

        public async Task SendAsync(Stream stream)
        {
            await stream.WriteAsync(_commandBytes.ToArray(), 0, _commandBytes.Count).ConfigureAwait(false);
            var expectedException = stream.ReadByte();
            if (expectedException == 0)
            {
                return;
            }

            if (expectedException == 0xFF)
            {
                var serializedExceptionLength = await stream.ReadInt32Async(CommandId).ConfigureAwait(false);
                using (var memoryStream = new MemoryStream(await stream.ReadAndVerifyBytesAsync(CommandId, serializedExceptionLength).ConfigureAwait(false)))
                {
                    var exception = ExceptionSerializer.DeserializeExceptionFromStream(memoryStream, CommandId);
                    if (exception != null)
                    {
                        throw exception;
                    }
                }

                throw new DotNetProxyException(CommandId, "Exception was thrown but not serialized properly.");
            }

            throw new DotNetProxyException(CommandId, "Stream is in an invalid state.");
        }

        /// <summary>
        /// Used where no reply is read, such as for Shutdown in the client.
        /// </summary>
        public void SendWithoutResponse(Stream stream)
        {
            stream.Write(_commandBytes.ToArray(), 0, _commandBytes.Count);
        }

        public Task SendWithoutResponseAsync(Stream stream)
        {
            return stream.WriteAsync(_commandBytes.ToArray(), 0, _commandBytes.Count);
        }
    }
}
