/*
 * Client-side implementation of the HiPro wrapper that forwards each call as a ProxyCommand,
 * tagged with InstanceId, over a stream it was given. Calls that return data read the reply from
 * the same stream right after sending. That reply is either a length prefix with that many bytes,
 * or a single bool. The properties block the calling thread on the matching async round trip.
 * Nothing in this class orders concurrent calls, so each reply is read by whichever call reads
 * next.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.Common.NetProxyInterface.Exceptions;
using PRINOZO.FCP.Programmers.HiPro;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;

namespace PRINOZO.Common.NetProxyInterface.HiPro.Client
{
    public sealed class HiProProxy : IHiProWrapper, IDisposable
    {
        /// <summary>
        /// Default I2C address for ReadAsync and WriteAsync when the caller gives none.
        /// </summary>
        public const byte DefaultI2cAddress = 0x40;
        public const ushort MaxWriteLength = 1500;
        /// <summary>
        /// Shared by every request and reply of this instance; Dispose sends a command on it but
        /// does not close it.
        /// </summary>
        private readonly Stream _stream;

        /// <summary>
        /// Passed into every ProxyCommand so the far side can tell which device instance a call is
        /// for.
        /// </summary>
        public uint InstanceId { get; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Each get or set is a full round trip over the stream, and it blocks until that trip
        /// completes.
        /// </summary>
        public bool AllowHighSpeed
        {
            get => ReadAllowHighSpeedAsync().AwaitSynchronously();
            set => SetAllowHighSpeedAsync(value).AwaitSynchronously();
        }

        public bool SupportsHighSpeed
        {
            get => ReadSupportsHighSpeedAsync().AwaitSynchronously();
        }

        public HiProProxy(Stream stream, uint instanceId)
        {
            _stream = stream;
            InstanceId = instanceId;
        }

        /// <summary>
        /// Reads a length prefix, then that many bytes, and parses the version from a MemoryStream
        /// over just those bytes. The parser therefore cannot read past this reply into the stream.
        /// </summary>
        public async Task<HiProVersion> GetVersionAsync()
        {
            var command = new ProxyCommand(ProxyCommandId.HiProGetVersion, InstanceId);
            await command.SendAsync(_stream).ConfigureAwait(false);

            int responseLength = await _stream.ReadInt32Async(command.CommandId).ConfigureAwait(false);
            var responseBytes = await _stream.ReadAndVerifyBytesAsync(command.CommandId, responseLength).ConfigureAwait(false);

            using (var ms = new MemoryStream(responseBytes))
            {
                return HiProProxyVersionSerializer.DeserializeFromStream(ms, command.CommandId);
            }
        }

        /// <summary>
        /// Reply layout: byte 0 is the responding flag and the remaining bytes are a serialized
        /// version. For example, a reply starting 0x01 gives true, followed by the parsed version.
        /// </summary>
        public async Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync()
        {
            var command = new ProxyCommand(ProxyCommandId.HiProIsProgrammerResponsding, InstanceId);
            await command.SendAsync(_stream).ConfigureAwait(false);

            int resultLength = await _stream.ReadInt32Async(command.CommandId).ConfigureAwait(false);
            byte[] resultBytes = await _stream.ReadAndVerifyBytesAsync(command.CommandId, resultLength).ConfigureAwait(false);
            // Only 0x01 counts as responding; any other first byte gives false. This line assumes
            // the reply has at least one byte.
            bool isResponding = resultBytes[0] == 0x1;

            // Drops the flag byte so that the version parser starts at the version data.
            byte[] versionBytes = resultBytes.QuickSkip(1).ToArray();

            using (var ms = new MemoryStream(versionBytes))
            {
                var version = HiProProxyVersionSerializer.DeserializeFromStream(ms, command.CommandId);
                return Tuple.Create(isResponding, version);
            }
        }

        /// <summary>
        /// Sends one channel byte and reads no reply.
        /// </summary>
        public async Task SelectChannelAsync(Side channel)
        {
            channel.ThrowIfValueIsUndefined(nameof(channel));

            var command = new ProxyCommand(ProxyCommandId.HiProSelectChannel, InstanceId);
            command.Add(channel.ToByte());

            await command.SendAsync(_stream).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends one channel byte, then reads a single bool reply.
        /// </summary>
        public async Task<bool> IsDeviceAttachedAsync(Side channel)
        {
            channel.ThrowIfValueIsUndefined(nameof(channel));

            var command = new ProxyCommand(ProxyCommandId.HiProIsDeviceAttached, InstanceId);
            command.Add(channel.ToByte());

            await command.SendAsync(_stream).ConfigureAwait(false);
            return await _stream.ReadBoolAsync(command.CommandId).ConfigureAwait(false);
        }

        /// <summary>
        /// Has the far side open its device instance ahead of the first call.
        /// </summary>
        public async Task InitializeAsync()
        {
            var command = new ProxyCommand(ProxyCommandId.HiProInitializeInstance, InstanceId);
            await command.SendAsync(_stream).ConfigureAwait(false);
        }

        #region IProgrammerWrapper Interface

        /// <summary>
        /// Forwards to the parameterless overload.
        /// </summary>
        public async Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync(Common.Logging.ICategorizedLogger logger)
        {
            return await IsProgrammerRespondingAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Payload is channel byte, address byte, four-byte length and one-byte logging flag, seven
        /// bytes in all. For example, length 16 is sent as 10 00 00 00 on a little-endian machine.
        /// The reply is a length prefix followed by that many data bytes.
        /// </summary>
        public async Task<byte[]> ReadAsync(int length, Side channel, byte i2cAddress = DefaultI2cAddress, bool allowLogging = true)
        {
            channel.ThrowIfValueIsUndefined(nameof(channel));
            length.ThrowIfLessThan(nameof(length), 0);

            var command = new ProxyCommand(ProxyCommandId.HiProRead, InstanceId);
            command.Add(channel.ToByte());
            command.Add(i2cAddress);
            command.AddRange(BitConverter.GetBytes(length));
            command.AddRange(BitConverter.GetBytes(allowLogging));

            await command.SendAsync(_stream).ConfigureAwait(false);

            int responseLength = await _stream.ReadInt32Async(command.CommandId).ConfigureAwait(false);

            return await _stream.ReadAndVerifyBytesAsync(command.CommandId, responseLength).ConfigureAwait(false);
        }

        /// <summary>
        /// Payload is data.Length as four bytes, channel, address, offset, length, and then the
        /// whole data array. offset and length travel only as numbers for the far side to apply.
        /// For example, three data bytes with offset 1 and length 2 give a payload of 4+1+1+4+4+3 =
        /// 17 bytes. No reply is read.
        /// </summary>
        public async Task WriteAsync(byte[] data, Side channel, int offset = 0,
            int length = 0, byte i2cAddress = DefaultI2cAddress)
        {
            data.ThrowIfNull(nameof(data));
            channel.ThrowIfValueIsUndefined(nameof(channel));
            length.ThrowIfLessThan(nameof(length), 0);
            offset.ThrowIfLessThan(nameof(offset), 0);

            var command = new ProxyCommand(ProxyCommandId.HiProWrite, InstanceId);
            command.AddRange(BitConverter.GetBytes(data.Length));
            command.Add(channel.ToByte());
            command.Add(i2cAddress);
            command.AddRange(BitConverter.GetBytes(offset));
            command.AddRange(BitConverter.GetBytes(length));
            command.AddRange(data);
            await command.SendAsync(_stream).ConfigureAwait(false);

        }

        /// <summary>
        /// The flag is sent as one BitConverter byte and no reply is read.
        /// </summary>
        public async Task EnableBatteryVoltageAsync(bool enable)
        {
            var command = new ProxyCommand(ProxyCommandId.HiProEnableBatteryVoltage, InstanceId);
            command.AddRange(BitConverter.GetBytes(enable));
            await command.SendAsync(_stream).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a one-byte flag and returns the bool reply that the far side sends back.
        /// </summary>
        public async Task<bool> SetEnable50mAbatAsync(bool enabled)
        {
            var command = new ProxyCommand(ProxyCommandId.HiProSetEnable50mAbat, InstanceId);
            command.AddRange(BitConverter.GetBytes(enabled));

            await command.SendAsync(_stream).ConfigureAwait(false);
            return await _stream.ReadBoolAsync(command.CommandId).ConfigureAwait(false);
        }

        /// <summary>
        /// Rejects negative values, then sends the millivolt value as four bytes with no reply
        /// read.
        /// </summary>
        public async Task SetOutputVoltageAsync(int millivolts)
        {
            millivolts.ThrowIfLessThan(nameof(millivolts), 0);

            var command = new ProxyCommand(ProxyCommandId.HiProSetOutputVoltage, InstanceId);
            command.AddRange(BitConverter.GetBytes(millivolts));
            await command.SendAsync(_stream).ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// Backs SupportsHighSpeed by sending the request and reading one bool reply.
        /// </summary>
        private async Task<bool> ReadSupportsHighSpeedAsync()
        {
            var command = new ProxyCommand(ProxyCommandId.HiProSupportsHighSpeed, InstanceId);
            await command.SendAsync(_stream).ConfigureAwait(false);
            return await _stream.ReadBoolAsync(command.CommandId).ConfigureAwait(false);
        }

        /// <summary>
        /// Backs the AllowHighSpeed setter by sending the flag as one byte, with no reply read.
        /// </summary>
        private async Task SetAllowHighSpeedAsync(bool val)
        {
            var command = new ProxyCommand(ProxyCommandId.HiProSetAllowHighSpeed, InstanceId);
            command.AddRange(BitConverter.GetBytes(val));

            await command.SendAsync(_stream).ConfigureAwait(false);
        }

        /// <summary>
        /// Backs the AllowHighSpeed getter by reading one bool reply.
        /// </summary>
        private async Task<bool> ReadAllowHighSpeedAsync()
        {
            var command = new ProxyCommand(ProxyCommandId.HiProGetAllowHighSpeed, InstanceId);

            await command.SendAsync(_stream).ConfigureAwait(false);
            return await _stream.ReadBoolAsync(command.CommandId).ConfigureAwait(false);
        }

        #region IDisposable Support

        /// <summary>
        /// Sends the dispose command synchronously and reads no reply. Each call sends it again,
        /// and if Send throws, IsDisposed stays false.
        /// </summary>
        public void Dispose()
        {
            var command = new ProxyCommand(ProxyCommandId.HiProDispose, InstanceId);
            command.Send(_stream);
            IsDisposed = true;
        }
        #endregion
    }
}
