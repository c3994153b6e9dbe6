/*
 * Serves HiPro programmer commands that arrive on a stream. A background loop reads a two-byte
 * command id, then that command's arguments, calls an IHiProWrapper and writes a reply back on the
 * same stream. Each request starts with a uint instance id that picks a wrapper from a dictionary;
 * the wrapper is created through the supplied factory on first use and kept until a dispose
 * command removes it. A reply is either the Success byte plus any result bytes, or byte 255 plus
 * an int32 length and a serialized exception. The loop runs until the stream ends, cancellation is
 * requested or an exception escapes a command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.Common.NetProxyInterface.Exceptions;
using PRINOZO.Common.NetProxyInterface.Server;
using PRINOZO.FCP.Programmers.HiPro;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using Nito.AsyncEx;

namespace PRINOZO.Common.NetProxyInterface.HiPro.Server
{
    /// <summary>
    /// Commands are handled only through the async path that the constructor starts. The wrapper
    /// instances created on behalf of clients are held by this handler and released through
    /// DisposeInstance.
    /// </summary>
    internal class HiProProxyCommandHandler : DotNetProxyCommandHandlerBase
    {
        /// <summary>
        /// StreamName is only stored; nothing in this class reads it.
        /// </summary>
        public string StreamName { get; }
        private readonly CancellationToken _cancellationToken;
        private readonly Action<string> _logMessage;
        /// <summary>
        /// Keys are the instance ids sent by the client. GetHiProWrapper adds entries lazily and
        /// DisposeInstance removes them.
        /// </summary>
        private readonly Dictionary<uint, IHiProWrapper> _hiProWrapperInstances = new Dictionary<uint, IHiProWrapper>();
        /// <summary>
        /// Called once for each id that has no entry yet; each result is stored under the id that
        /// triggered the call.
        /// </summary>
        private readonly Func<IHiProWrapper> _connectHiProWrapper;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The command loop starts inside the constructor, so commandStream must already be usable
        /// when the handler is constructed.
        /// </summary>
        public HiProProxyCommandHandler(
            string streamName,
            Stream commandStream,
            Func<IHiProWrapper> createHiProWrapperInstance,
            Action<string> logMessage,
            CancellationToken cancellationToken) : base(commandStream)
        {
            StreamName = streamName;
            _cancellationToken = cancellationToken;
            _logMessage = logMessage;
            _connectHiProWrapper = createHiProWrapperInstance;
            _logger = Logger.Common().BindCategory("HiProProxyCommandHandler");
            // LongRunning gives the loop its own thread. Blocking on each command with
            // GetAwaiter().GetResult() handles commands strictly one at a time, in arrival order.
            // Because the token is passed to StartNew, a token that is already cancelled stops the
            // loop from starting at all.
            Task.Factory.StartNew(() =>
            {
                Thread.CurrentThread.Name = "HiProCommandHandlerThread";
                try
                {
                    while (HandleCommandAsync(commandStream).GetAwaiter().GetResult())
                    {
                        // Nothing to do, this is just a loop.
                    }
                }
                catch (Exception ex)
                {
                    // Only errors that escape the per-command reply wrappers reach this point,
                    // such as an unknown command id. After logging, the rethrow faults the task
                    // and ends the loop, and the client gets no reply.
                    _logger.Error("HiPro command loop error", ex);
                    throw;
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Any command that names an unknown id creates and stores a wrapper through the factory,
        /// so initialization never has to come first.
        /// </summary>
        private IHiProWrapper GetHiProWrapper(uint id)
        {
            if (!_hiProWrapperInstances.TryGetValue(id, out var wrapper))
            {
                wrapper = _connectHiProWrapper();
                _hiProWrapperInstances[id] = wrapper;
            }
            return wrapper;
        }

        /// <summary>
        /// The loop started in the constructor calls HandleCommandAsync directly, so this override
        /// only throws.
        /// </summary>
        protected override bool HandleCommand(Stream stream)
        {
            throw new NotImplementedException("This class uses the HandleCommandAsync method instead.");
        }

        /// <summary>
        /// Returns false to stop the loop. A byte value below zero means the stream has ended. The
        /// cancellation checks come after each blocking read, so a read that returns after
        /// cancellation ends the loop instead of dispatching a command.
        /// </summary>
        private async Task<bool> HandleCommandAsync(Stream stream)
        {
            var highByte = stream.ReadByte();
            if (_cancellationToken.IsCancellationRequested) return false;
            if (highByte < 0) return false;
            var lowByte = stream.ReadByte();
            if (lowByte < 0) return false;
            if (_cancellationToken.IsCancellationRequested) return false;
            // BitConverter uses the machine's byte order. On a little-endian machine the first
            // byte read becomes the low-order byte: bytes 0x01 then 0x02 give command value
            // 0x0201.
            var command = (ProxyCommandId)BitConverter.ToUInt16(new[] {(byte)highByte, (byte)lowByte}, 0);
            _logMessage?.Invoke($"{command}");
            return await HandleCommandPrivateAsync(command, stream).ConfigureAwait(false);
        }

        /// <summary>
        /// Each case reads the instance id first and then its own arguments in a fixed order, which
        /// the client must match. The lambda is passed to a reply wrapper, so a failure is reported
        /// to the client instead of ending the loop. Lambdas with no return value use the overload
        /// that sends only the Success byte.
        /// </summary>
        private async Task<bool> HandleCommandPrivateAsync(ProxyCommandId commandId, Stream stream)
        {
            switch (commandId)
            {
                case ProxyCommandId.HiProDispose:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        // Goes through the same public DisposeInstance used by other callers, so
                        // the wrapper is disposed and its id forgotten.
                        DisposeInstance(id);
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProInitializeInstance:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        // Only makes sure a wrapper exists for the id; the reply carries no data
                        // beyond the Success byte.
                        GetHiProWrapper(id);
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProIsDeviceAttached:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var channel = GetHiProWrapper(id);
                        // One byte selects the side and is converted by SideFromByte. The reply is
                        // the single byte that BitConverter produces for a bool.
                        var sideValue = await stream.ReadSingleByteAsync(commandId).ConfigureAwait(false);
                        var result = await channel.IsDeviceAttachedAsync(sideValue.SideFromByte()).ConfigureAwait(false);
                        return BitConverter.GetBytes(result);
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProGetVersion:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var resultVersion = await GetHiProWrapper(id).GetVersionAsync().ConfigureAwait(false);
                        byte[] resultBytes;
                        using (var ms = new MemoryStream())
                        {
                            HiProProxyVersionSerializer.SerializeToStream(resultVersion, ms);
                            resultBytes = ms.ToArray();
                        }
                        var result = new List<byte>();
                        // The reply is an int32 length in machine byte order, then the serialized
                        // version. For example, 12 serialized bytes give a 4-byte length of 12
                        // followed by those 12 bytes.
                        result.AddRange(BitConverter.GetBytes(resultBytes.Length));
                        result.AddRange(resultBytes);
                        return result.ToArray();
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProIsProgrammerResponsding:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var result = await GetHiProWrapper(id).IsProgrammerRespondingAsync().ConfigureAwait(false);
                        var resultBool = BitConverter.GetBytes(result.Item1);
                        byte[] resultVersion;
                        using (var ms = new MemoryStream())
                        {
                            HiProProxyVersionSerializer.SerializeToStream(result.Item2, ms);
                            resultVersion = ms.ToArray();
                        }
                        var resultBytes = new List<byte>();
                        // The length covers both parts. A version that serializes to 10 bytes
                        // gives length 11, then the one bool byte, then the 10 version bytes.
                        resultBytes.AddRange(BitConverter.GetBytes(resultBool.Length + resultVersion.Length));
                        resultBytes.AddRange(resultBool);
                        resultBytes.AddRange(resultVersion);
                        return resultBytes.ToArray();
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProSelectChannel:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var channel = GetHiProWrapper(id);
                        var channelValue = await stream.ReadSingleByteAsync(commandId).ConfigureAwait(false);
                        await channel.SelectChannelAsync(channelValue.SideFromByte()).ConfigureAwait(false);
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProRead:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var channel = GetHiProWrapper(id);
                        // The arguments form a fixed 7-byte block: side at offset 0, script side
                        // at 1, the int32 byte count at 2 to 5, and the checksum flag at 6.
                        var data = await stream.ReadAndVerifyBytesAsync(commandId, 7).ConfigureAwait(false);
                        var side = data[0];
                        var scriptSide = data[1];
                        var bytesToRead = BitConverter.ToInt32(data, 2);
                        // Only a last byte of exactly 1 sets ignoreChecksum; 0 or any other value
                        // leaves it false.
                        var ignoreChecksum = data.Last() == 1;
                        var result = await channel.ReadAsync(bytesToRead, side.SideFromByte(), scriptSide, ignoreChecksum).ConfigureAwait(false);
                        var resultBytes = new List<byte>();
                        // The bytes read are returned with an int32 length prefix in machine byte
                        // order.
                        resultBytes.AddRange(BitConverter.GetBytes(result.Length));
                        resultBytes.AddRange(result);
                        return resultBytes.ToArray();
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProWrite:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var channel = GetHiProWrapper(id);
                        // Write arguments arrive in this order: the payload length, then a 10-byte
                        // block, then the payload itself. The length is checked before anything
                        // further is read.
                        var arrayLength = await stream.ReadInt32Async(commandId).ConfigureAwait(false);
                        if (arrayLength < 0)
                        {
                            throw new InvalidDataException($"Invalid data length {arrayLength} for command {commandId}");
                        }
                        var data = await stream.ReadAndVerifyBytesAsync(commandId, 10).ConfigureAwait(false);
                        var side = data[0];
                        var scriptSide = data[1];
                        // Both ints are in machine byte order: the address occupies bytes 2 to 5
                        // and the timeout bytes 6 to 9.
                        var addressToWriteTo = BitConverter.ToInt32(data, 2);
                        var timeout = BitConverter.ToInt32(data, 6);
                        // The payload follows the 10-byte block and is exactly arrayLength bytes
                        // long. A length of zero yields an empty array and reads nothing more.
                        var bytes = await ReadPayloadAsync(stream, commandId, arrayLength).ConfigureAwait(false);
                        await channel.WriteAsync(bytes, side.SideFromByte(), addressToWriteTo, timeout, scriptSide).ConfigureAwait(false);
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProEnableBatteryVoltage:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var channel = GetHiProWrapper(id);
                        var enable = await stream.ReadBoolAsync(commandId).ConfigureAwait(false);
                        await channel.EnableBatteryVoltageAsync(enable).ConfigureAwait(false);
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProSetEnable50mAbat:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var channel = GetHiProWrapper(id);
                        var enable = await stream.ReadBoolAsync(commandId).ConfigureAwait(false);
                        var result = await channel.SetEnable50mAbatAsync(enable).ConfigureAwait(false);
                        return BitConverter.GetBytes(result);
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProSetOutputVoltage:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var channel = GetHiProWrapper(id);
                        // The int32 value is passed to the wrapper unchanged.
                        var mV = await stream.ReadInt32Async(commandId).ConfigureAwait(false);
                        await channel.SetOutputVoltageAsync(mV).ConfigureAwait(false);
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProSupportsHighSpeed:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var channel = GetHiProWrapper(id);
                        // This is a synchronous property read; the lambda is async only so that it
                        // fits the result-returning overload. The reply is one bool byte.
                        return BitConverter.GetBytes(channel.SupportsHighSpeed);
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProGetAllowHighSpeed:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var channel = GetHiProWrapper(id);
                        return BitConverter.GetBytes(channel.AllowHighSpeed);
                    }).ConfigureAwait(false);
                    break;
                case ProxyCommandId.HiProSetAllowHighSpeed:
                    await HandleCommandAndSendResponseAsync(stream, async () =>
                    {
                        var id = await stream.ReadUint32Async(commandId).ConfigureAwait(false);
                        var channel = GetHiProWrapper(id);
                        var enable = await stream.ReadBoolAsync(commandId).ConfigureAwait(false);
                        // The setting applies only to the wrapper for this id, and the reply is
                        // just the Success byte.
                        channel.AllowHighSpeed = enable;
                    }).ConfigureAwait(false);
                    break;
                default:
                    // This is thrown outside any reply wrapper. No reply is written, and the
                    // exception propagates to the command loop, which logs it and stops.
                    throw new ArgumentException($"Unexpected command {commandId}", nameof(commandId));
            }

            // Checked after each command, so cancellation that happens during handling ends the
            // loop only once that command's reply has been written.
            return !_cancellationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Reads exactly length bytes in pieces of at most 81920. A length of 200000 is read as
        /// 81920, 81920 and 36160 bytes, then joined into one array. A length of zero skips the
        /// loop and returns an empty array.
        /// </summary>
        private static async Task<byte[]> ReadPayloadAsync(Stream stream, ProxyCommandId commandId, int length)
        {
            const int chunkSize = 81920;
            using (var ms = new MemoryStream())
            {
                var remaining = length;
                while (remaining > 0)
                {
                    var count = Math.Min(chunkSize, remaining);
                    var chunk = await stream.ReadAndVerifyBytesAsync(commandId, count).ConfigureAwait(false);
                    ms.Write(chunk, 0, count);
                    remaining -= count;
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Disposes the wrapper for instanceId and drops the entry, so a later command with the
        /// same id gets a fresh wrapper from the factory.
        /// </summary>
        public void DisposeInstance(uint instanceId)
        {
            GetHiProWrapper(instanceId).Dispose();
            _hiProWrapperInstances.Remove(instanceId);
        }

        /// <summary>
        /// This reply wrapper is for commands with no result; on success it writes only one byte
        /// from Success. Any exception from the handler, including argument validation, becomes an
        /// error reply, and the loop carries on with the next command.
        /// </summary>
        private async Task HandleCommandAndSendResponseAsync(Stream stream, Func<Task> handler)
        {
            try
            {
                await handler().ConfigureAwait(false);
                await stream.WriteAsync(Success, 0, 1).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A base-class flag decides whether the failure is also logged locally. The
                // exception is sent to the client either way.
                if (LogCommandExceptionsBeforeSerializingToClient)
                {
                    _logger.Error("HiPro Command error", ex);
                }
                // The error reply is byte 255, then the serialized exception's length as an int32
                // in machine byte order, then the exception bytes. It is flushed so the client
                // receives it straight away.
                var bytes = new List<byte> {(byte)255};
                using (var ms = new MemoryStream())
                {
                    ExceptionSerializer.SerializeExceptionToStream(ex, ms);
                    await ms.FlushAsync().ConfigureAwait(false);
                    var exceptionBytes = ms.ToArray();
                    bytes.AddRange(BitConverter.GetBytes(exceptionBytes.Length));
                    bytes.AddRange(exceptionBytes);
                }
                await stream.WriteAsync(bytes.ToArray(), 0, bytes.Count).ConfigureAwait(false);
                await stream.FlushAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Works like the overload above, but the handler's result bytes follow the Success byte.
        /// The count is responseBytes.Length + 1, so exactly one byte from Success comes before the
        /// result bytes.
        /// </summary>
        private async Task HandleCommandAndSendResponseAsync(Stream stream, Func<Task<byte[]>> handler)
        {
            try
            {
                var responseBytes = await handler().ConfigureAwait(false);
                await stream.WriteAsync(Success.Concat(responseBytes), 0, responseBytes.Length + 1).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A base-class flag decides whether the failure is also logged locally. The
                // exception goes to the client regardless.
                if (LogCommandExceptionsBeforeSerializingToClient)
                {
                    _logger.Error("HiPro Command error", ex);
                }
                // The error framing is the same as in the other overload, so the client can decode
                // failures the same way for every command.
                var bytes = new List<byte> {(byte)255};
                using (var ms = new MemoryStream())
                {
                    ExceptionSerializer.SerializeExceptionToStream(ex, ms);
                    await ms.FlushAsync().ConfigureAwait(false);
                    var exceptionBytes = ms.ToArray();
                    bytes.AddRange(BitConverter.GetBytes(exceptionBytes.Length));
                    bytes.AddRange(exceptionBytes);
                }
                await stream.WriteAsync(bytes.ToArray(), 0, bytes.Count).ConfigureAwait(false);
                await stream.FlushAsync().ConfigureAwait(false);
            }
        }
    }
}
