/*
 * Drives the Bluegiga programmer stack over an in-memory serial port that plays the dongle. The
 * tests check the open sequence, reading the firmware version, how wrong or short answers and
 * error events fail a request, and how headers and persistent-store write commands are laid out in
 * bytes. Dongle answers each frame written to it by queuing a reply frame on a channel, which
 * ReadAsync hands back to the stack; Answer lets a test replace every reply. OpenAgentAsync opens
 * the message API over the dongle's port and puts a transaction agent on it. Unwrap strips
 * wrappers so the protocol exception underneath can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.PersistentStore;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.ComPort;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using Xunit;

namespace ProFit.Tests.Bluegiga
{
    public class BluegigaTests
    {
        /// <summary>
        /// Every awaited call is bounded by this, so a reply that never comes fails the test
        /// instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Connecting aids over the Bluegiga dongle: its transceiver factory lists the dongle's serial port,
        /// the connection opens over it (GAP procedure ended, dongle address read) and reads the
        /// dongle's firmware version from the system get-info response.
        /// </summary>
        [Fact]
        public async Task BluegigaProgrammerOpensOverItsSerialPortAndReadsTheFirmwareVersion()
        {
            var dongle = new Dongle();
            var factory = new BluegigaTransceiverFactory(Logger.Common().BindCategory("test"), dongle);

            // The factory lists exactly one transceiver, the dongle's COM7 port.
            var info = (await factory.GetConnectedTransceiversAsync()).Single();
            using var connection = await factory.CreateAsync(info);
            await connection.OpenAsync().WaitAsync(Limit);

            Assert.Equal("COM7", info.Port);
            Assert.Equal(new Version(1, 3, 2, 122), await ((BluegigaProgrammerConnection)connection).GetProgrammerFirmwareVersionAsync().WaitAsync(Limit));
            // The request log shows that the GAP command 0x04 and the System command 0x02 were
            // sent.
            Assert.Contains(((byte)CommandClassId.GenericAccessProfile, (byte)0x04), dongle.Requests);
            Assert.Contains(((byte)CommandClassId.System, (byte)0x02), dongle.Requests);
        }

        [Fact]
        public async Task AResponseToAnotherCommandFailsTheRequestAsUnexpected()
        {
            // Every request is answered with a six-byte System 0x02 response, so a get-info
            // request, command 0x08, gets the reply to another command.
            var dongle = new Dongle { Answer = (cls, code) => Frame(false, CommandClassId.System, 0x02, new byte[6]) };
            var agent = await OpenAgentAsync(dongle);

            var error = await Assert.ThrowsAnyAsync<Exception>(() => new GetInfoCommand(agent).GetProgrammerInfoAsync().WaitAsync(Limit));

            Assert.Equal(ProtocolErrorId.UnexpectedResponse, Assert.IsType<BluegigaProtocolException>(Unwrap(error)).ProtocolErrorId);
        }

        [Fact]
        public async Task AProtocolErrorEventFailsTheOutstandingRequestWithItsLittleEndianCode()
        {
            // Answers every request with an event frame of class System, command 0x06, whose two
            // payload bytes carry the code the test expects to be read as CommandNotRecognized.
            var dongle = new Dongle { Answer = (cls, code) => Frame(true, CommandClassId.System, 0x06, new byte[] { 0x84, 0x01 }) };
            var agent = await OpenAgentAsync(dongle);

            var error = await Assert.ThrowsAnyAsync<Exception>(() => new GetInfoCommand(agent).GetProgrammerInfoAsync().WaitAsync(Limit));

            Assert.Equal(ProtocolErrorId.CommandNotRecognized, Assert.IsType<BluegigaProtocolException>(Unwrap(error)).ProtocolErrorId);
        }

        [Fact]
        public async Task AGetInfoResponseShorterThanTwelveBytesIsRefused()
        {
            // Replies to get-info with eleven payload bytes, one fewer than the twelve the default
            // reply carries.
            var dongle = new Dongle { Answer = (cls, code) => Frame(false, CommandClassId.System, 0x08, new byte[11]) };
            var agent = await OpenAgentAsync(dongle);

            await Assert.ThrowsAnyAsync<ArgumentException>(() => new GetInfoCommand(agent).GetProgrammerInfoAsync().WaitAsync(Limit));
        }

        [Fact]
        public void HeaderCarriesTheEventBitAndAnElevenBitLength()
        {
            // Traces the layout that Frame builds: 0x81 has the event bit 0x80 set and its low bit
            // 0x01 gives the high part of the length, so together with 0x02 the length is 0x102;
            // 0x03 is the class and 0x04 the command.
            var header = new BluegigaHeader(new byte[] { 0x81, 0x02, 0x03, 0x04 });

            Assert.True(header.IsEvent);
            Assert.Equal(0x102, header.DataLength);
            Assert.Equal(CommandClassId.Connection, header.CommandClass);
            Assert.Equal(4, header.CommandCode);
            // A message with only 0x101 data bytes after the 4-byte header does not match the
            // header's length of 0x102 and is refused.
            Assert.ThrowsAny<ArgumentException>(() => new BluegigaMessage(header, new ReadOnlyMemory<byte>(new byte[4 + 0x101])));
        }

        [Fact]
        public void PersistentStoreWritePutsTheSlotInTheKeysHighByteOnlyForSlottedKeys()
        {
            var slotted = new PersistentStoreWriteKeyCommand(PersistentStoreKey.PeripheralLongTermKey, 2, new byte[] { 0xAA, 0xBB });
            var single = new PersistentStoreWriteKeyCommand(PersistentStoreKey.CentralIdentityResolvingKey, 2, new byte[] { 0xCC });

            // Both frames have a 4-byte header (payload length 5 and 4, class 0x01, command 0x03),
            // then the two key bytes, a data length byte and the data. The slotted key's second
            // byte carries slot 2, while the other key's second byte stays 0 although slot 2 was
            // passed.
            Assert.Equal(new byte[] { 0x00, 0x05, 0x01, 0x03, 0x80, 0x02, 0x02, 0xAA, 0xBB }, slotted.Request.HeaderAndMessageBytes.ToArray());
            Assert.Equal(new byte[] { 0x00, 0x04, 0x01, 0x03, 0x07, 0x00, 0x01, 0xCC }, single.Request.HeaderAndMessageBytes.ToArray());
        }

        /// <summary>
        /// Opens the message API over the dongle port directly and puts a transaction agent on it,
        /// without the factory and connection the first test uses.
        /// </summary>
        private static async Task<BluegigaCommandTransactionAgent> OpenAgentAsync(Dongle dongle)
        {
            var api = new BluegigaMessageApi(dongle.CreateBluegigaVirtualComPort("COM7"), Logger.Common().BindCategory("test"));
            await api.OpenAsync().WaitAsync(Limit);
            return new BluegigaCommandTransactionAgent(api, Logger.Common().BindCategory("test"));
        }

        /// <summary>
        /// Removes AggregateException and BluegigaImmediateRequestErrorException layers as long as
        /// they have an inner exception. The pattern "is ... or ..." binds tighter than &amp;&amp;,
        /// so the inner-exception check applies to both types.
        /// </summary>
        private static Exception Unwrap(Exception e) => e is AggregateException or BluegigaImmediateRequestErrorException && e.InnerException != null ? Unwrap(e.InnerException) : e;

        /// <summary>
        /// The first header byte holds the event bit 0x80 and the payload length's bits above 8,
        /// the second byte its low 8 bits, then come class, command and payload; a 2-byte reply
        /// payload gives 0x00, 0x02, class, code, payload.
        /// </summary>
        private static byte[] Frame(bool isEvent, CommandClassId commandClass, byte code, byte[] payload) =>
            new byte[] { (byte)((isEvent ? 0x80 : 0) | (payload.Length >> 8)), (byte)payload.Length, (byte)commandClass, code }.Concat(payload).ToArray();

        /// <summary>
        /// A Bluegiga dongle on serial port COM7: each request frame written to the port is answered
        /// with a response of the same class and command (get-info and get-address with their
        /// payloads, every other command with result 0), unless the test sets another answer.
        /// </summary>
        private sealed class Dongle : Stream, IBluegigaVirtualComPortFactory, IVirtualComPort
        {
            /// <summary>
            /// Replies wait here until the stack reads them; an unbounded channel lets Write queue
            /// a reply without blocking.
            /// </summary>
            private readonly Channel<byte[]> _toHost = Channel.CreateUnbounded<byte[]>();
            /// <summary>
            /// The reply being handed out and how far the reads have got into it; starting empty at
            /// offset 0 makes the first read wait for a reply.
            /// </summary>
            private byte[] _pending = Array.Empty<byte>();
            private int _offset;

            public Func<byte, byte, byte[]> Answer { get; set; }
            public List<(byte, byte)> Requests { get; } = new();

            public IReadOnlyCollection<string> GetPresentBluegigaVirtualComPortNames() => new[] { "COM7" };
            public IVirtualComPort CreateBluegigaVirtualComPort(string portName, IComPortConfiguration optionalConfiguration = null) => this;
            public IComPortConfiguration DefaultConfiguration => null;

            public string PortLabel => "COM7";
            public bool IsOpen { get; private set; }
            public Stream PortStream => this;
            public void Open() => IsOpen = true;
            public override void Close() => IsOpen = false;

            public override void Write(byte[] buffer, int offset, int count)
            {
                // Each Write is taken as one whole frame: bytes 2 and 3 past the offset are its
                // class and command.
                byte cls = buffer[offset + 2], code = buffer[offset + 3];
                lock (Requests)
                    Requests.Add((cls, code));
                var answer = Answer?.Invoke(cls, code) ?? Frame(false, (CommandClassId)cls, code,
                    (cls, code) switch
                    {
                        (0, 0x08) => new byte[] { 1, 0, 3, 0, 2, 0, 122, 0, 0, 0, 1, 1 },
                        (0, 0x02) => new byte[] { 6, 5, 4, 3, 2, 1 },
                        _ => new byte[2],
                    });
                _toHost.Writer.TryWrite(answer);
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                // A new reply is taken from the channel only when the current one is used up, so
                // one reply may be read over several calls but no call returns bytes of two
                // replies.
                if (_offset == _pending.Length)
                {
                    _pending = await _toHost.Reader.ReadAsync(cancellationToken);
                    _offset = 0;
                }
                var n = Math.Min(count, _pending.Length - _offset);
                Array.Copy(_pending, _offset, buffer, offset, n);
                _offset += n;
                return n;
            }

            /// <summary>
            /// The synchronous read blocks on the asynchronous one.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count).GetAwaiter().GetResult();
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
