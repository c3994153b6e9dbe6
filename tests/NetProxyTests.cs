/*
 * Tests the path to a programmer driver held by another process. WithProxiedHiProAsync connects
 * both ends of a named pipe in this process. A HiProProxyCommandHandler sits on the server end,
 * building its wrapper through the proxy program's ConnectHiPro, and a HiProProxy sits on the
 * client end. A simulated aid sits on the left side of the static ProgrammingBox, which is set and
 * reset around each use. Other tests start the real proxy process, feed crafted events to
 * DotNetProxyEventManager from a MemoryStream, and check argument and reply-framing errors.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface;
using PRINOZO.Common.NetProxyInterface.Client;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.Common.NetProxyInterface.Events;
using PRINOZO.Common.NetProxyInterface.HiPro.Client;
using PRINOZO.Common.NetProxyInterface.HiPro.Server;
using PRINOZO.FCP.Programmers.HiPro;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;
using WiredProgrammerBox;
using Xunit;

namespace ProFit.Tests.NetProxy
{
    /// <summary>
    /// Connecting aids and parameter access when the programmer driver runs in the separate proxy process: the HiPro proxy
    /// client and the proxy's HiPro command handler talk over a named pipe, as the two processes
    /// do; the handler drives the HiPro wrapper, made as the proxy program makes it, over the
    /// programming box stand-in. The client also starts the proxy program itself.
    /// </summary>
    [Collection("ProgrammersTests")]
    public class NetProxyTests
    {
        /// <summary>
        /// The command byte the simulated aid answers with 1.
        /// </summary>
        private const byte IdentifyCommand = 0x05;

        private static readonly ICategorizedLogger Log = Logger.Common().BindCategory(nameof(NetProxyTests));

        /// <summary>A hearing aid at the SSI address 0x40 that answers identify with 1.</summary>
        private sealed class SimulatedAid : II2CDevice
        {
            /// <summary>
            /// The aid remembers only the first byte of the last write, and its next read depends
            /// on it.
            /// </summary>
            private byte _lastCommand;

            public bool Write(byte address, byte[] data)
            {
                _lastCommand = data[0];
                // A write is acknowledged only at 0x40. The false returned for 0x50 produces the
                // no-acknowledge error checked below.
                return address == 0x40;
            }

            public byte[] Read(byte address, int count)
            {
                if (address != 0x40)
                {
                    return null;
                }

                var reply = new byte[count];
                // The reply is count bytes with only the first set: after identify, a read of 2
                // gives {1, 0}.
                reply[0] = (byte)(_lastCommand == IdentifyCommand ? 1 : 0);
                return reply;
            }
        }

        private static async Task WithProxiedHiProAsync(Func<HiProProxy, Task> use)
        {
            var name = "profit-netproxy-" + Guid.NewGuid().ToString("N");
            // ProgrammingBox is static, so this state is shared and is undone in the finally
            // block.
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, new SimulatedAid());
            using var cancel = new CancellationTokenSource();
            // One server instance is allowed. Asynchronous options make the awaited connect calls
            // non-blocking.
            using var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            using var client = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                // Both ends connect concurrently because each waits for the other.
                await Task.WhenAll(server.WaitForConnectionAsync(), client.ConnectAsync());
                // The handler is not held. It is stopped through the cancellation token in the
                // finally block.
                _ = new HiProProxyCommandHandler(name, server, () => PRINOZO.App.NetProxy.Program.ConnectHiPro(Log), _ => { }, cancel.Token);
                var hiPro = new HiProProxy(client, 1);
                await hiPro.InitializeAsync();
                try
                {
                    await use(hiPro);
                }
                finally
                {
                    hiPro.Dispose();
                }
            }
            finally
            {
                // Stops the handler and detaches the box, so the next test starts without one.
                cancel.Cancel();
                ProgrammingBox.Attached = false;
            }
        }

        [Fact(Timeout = 30000)]
        public Task HearingAidIsReachedThroughTheProxyProcess()
        {
            return WithProxiedHiProAsync(async hiPro =>
            {
                Assert.Equal(ProgrammingBox.SerialNumber, (await hiPro.GetVersionAsync()).SerialNumber);
                Assert.True(await hiPro.IsDeviceAttachedAsync(Side.Left));

                await hiPro.WriteAsync(new[] { IdentifyCommand }, Side.Left);
                // The identify write followed by a 2-byte read gives {1, 0}, as the simulated aid
                // builds it.
                Assert.Equal(new byte[] { 1, 0 }, await hiPro.ReadAsync(2, Side.Left));
            });
        }

        [Fact(Timeout = 60000)]
        public async Task TheProxyProcessIsStartedBesideTheProgramAndAnswersForItsDriver()
        {
            // The process's own programming box stand-in has no box plugged in: the driver's refusal comes back.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            // Getting the instance starts the proxy program beside this one.
            var proxy = DotNetProxyClient.Instance;
            try
            {
                // The driver fails, yet the connection stays up. The failure is returned as a
                // reply, not a broken pipe.
                await Assert.ThrowsAnyAsync<HiProException>(() => proxy.GetHiProAsync());
                Assert.True(proxy.IsConnected);
            }
            finally
            {
                proxy.CloseConnection();
            }

            // CloseConnection leaves the client disconnected.
            Assert.False(proxy.IsConnected);
        }

        [Fact(Timeout = 30000)]
        public Task ADriverErrorComesBackAsItsOwnExceptionAndTheStreamStaysInStep()
        {
            return WithProxiedHiProAsync(async hiPro =>
            {
                // At address 0x50 the simulated aid refuses the write. The driver's no-acknowledge
                // status comes back as a HiProException naming the call and the side.
                var nack = await Assert.ThrowsAnyAsync<HiProException>(() => hiPro.WriteAsync(new[] { IdentifyCommand }, Side.Left, i2cAddress: 0x50));
                Assert.Equal(ProgrammingBox.NoAcknowledgeStatus, nack.ErrorCode);
                Assert.Contains("StartIICWrite on side Left", nack.Message);

                // The next command still reads its own reply.
                Assert.True(await hiPro.IsDeviceAttachedAsync(Side.Left));
            });
        }

        [Fact(Timeout = 10000)]
        public async Task AnEventForAControllerNoLongerHeldIsSkippedWholeAndTheNextOneIsRead()
        {
            // All three events are written one after another into one stream, then rewound so the
            // manager reads them in order.
            using var stream = new MemoryStream();
            var channelError = new ProxyEvent(ProxyEventId.NoahLinkWiredChannelError);
            // Both NoahLink events name controller 7. The manager's controller getters return
            // null, so each event must be skipped whole, or the log event after them cannot be
            // parsed.
            channelError.AddRange(BitConverter.GetBytes(7u));
            channelError.AddRange("channel lost".ConvertStringToStreamBytes());
            channelError.Send(stream);
            var powerOff = new ProxyEvent(ProxyEventId.NoahLinkWiredPowerOff);
            powerOff.AddRange(BitConverter.GetBytes(7u));
            powerOff.Add(1);
            powerOff.Send(stream);
            // The log event carries a level byte, a category, a message, a UTC timestamp in binary
            // form, and an 8-byte zero.
            var log = new ProxyEvent(ProxyEventId.LogEntry);
            log.Add((byte)LogLevel.Info);
            log.AddRange("NoahLink".ConvertStringToStreamBytes());
            log.AddRange("after".ConvertStringToStreamBytes());
            log.AddRange(BitConverter.GetBytes(DateTime.UtcNow.ToBinary()));
            log.AddRange(BitConverter.GetBytes(0L));
            log.Send(stream);
            stream.Position = 0;

            var logged = new TaskCompletionSource<LogEntry>();
            // TrySetResult keeps a repeated delivery from throwing.
            _ = new DotNetProxyEventManager(stream, () => null, () => null, entry => logged.TrySetResult(entry), CancellationToken.None);

            Assert.Equal("after", (await logged.Task).Message);
        }

        [Fact]
        public async Task ArgumentsAreCheckedBeforeAnythingIsSent()
        {
            using var stream = new MemoryStream();
            var hiPro = new HiProProxy(stream, 1);

            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => hiPro.ReadAsync(-1, Side.Left));
            await Assert.ThrowsAsync<ArgumentNullException>(() => hiPro.WriteAsync(null, Side.Left));
            // Both invalid calls throw before any byte reaches the stream.
            Assert.Equal(0, stream.Length);
        }

        [Fact]
        public void ShortOrCorruptRepliesAreReportedAsProxyErrors()
        {
            // The length prefix claims 10 bytes, but none follow.
            var header = BitConverter.GetBytes(10);
            using var shortReply = new MemoryStream(header);
            Assert.Throws<DotNetProxyException>(() => shortReply.ReadString(ProxyCommandId.HiProGetVersion));

            using var negative = new MemoryStream(BitConverter.GetBytes(-1));
            // A negative length is refused as well.
            Assert.Throws<DotNetProxyException>(() => negative.ReadString(ProxyCommandId.HiProGetVersion));

            using var roundTrip = new MemoryStream();
            roundTrip.WriteString("ab");
            // A null string is written so that it reads back as empty, as the last assertion
            // shows.
            roundTrip.WriteString(null);
            roundTrip.Position = 0;
            Assert.Equal("ab", roundTrip.ReadString(ProxyCommandId.HiProGetVersion));
            Assert.Equal("", roundTrip.ReadString(ProxyCommandId.HiProGetVersion));
        }
    }
}
