/*
 * Drives the programmer layers against simulated hardware and checks what each layer reports back.
 * The HiPro tests attach the static ProgrammingBox, put SimulatedAid instances on its sides and
 * detach it again in finally. The SpeedPort tests plug a SimulatedSpeedPort into the static
 * HidDeviceList and unplug it in finally. SimulatedSpeedPort turns every written request into one
 * queued reply for the next Read, and passes I2C frames to the SimulatedAid registered under the
 * frame's channel byte. WithoutAProgrammerPluggedInNoneAnswers depends on every other test undoing
 * that shared state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DGA_BT_DRVLib;
using HidDevices;
using NOAHlinkDRVLib;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.HiPro;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;
using PRINOZO.FCP.ProgrammerSDK.DotNetFramework.NoahLinkWired;
using PRINOZO.FCP.ProgrammerSDK.Speedport;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;
using WiredProgrammerBox;
using Xunit;

namespace ProFit.Tests.Programmers
{
    /// <summary>
    /// Connecting aids: wired programmers are found, logged in to, and reach the hearing aids on their
    /// channels, through the HiPro wrapper, the SpeedPort SDK and the NOAHlink driver enumeration.
    /// The programmers are the stand-ins in stubs/; the hearing aids are the simulated ones below.
    /// </summary>
    [Collection(nameof(ProgrammersTests))]
    public class ProgrammersTests
    {
        /// <summary>
        /// SimulatedAid looks only at this first byte. Once it has been written, a read's first
        /// byte is 1, which is the "&gt; 0" the tests assert.
        /// </summary>
        private const byte IdentifyCommand = 0x05;

        private static readonly ICategorizedLogger Log = Logger.Common().BindCategory(nameof(ProgrammersTests));

        /// <summary>
        /// A hearing aid on an I2C channel: it answers at the SSI address 0x40 and the debug port
        /// 0x60, and replies to the identify command with a non-zero first byte.
        /// </summary>
        private sealed class SimulatedAid : II2CDevice
        {
            /// <summary>
            /// This is the first byte of the last accepted write. It starts at zero, so a read
            /// before any write answers 0.
            /// </summary>
            private byte _lastCommand;

            /// <summary>
            /// Any address other than 0x40 or 0x60 is refused with false.
            /// AnAddressNoHearingAidAnswersIsNotAcknowledged relies on this for 0x50. The data must
            /// hold at least one byte, because data[0] is read unchecked.
            /// </summary>
            public bool Write(byte address, byte[] data)
            {
                if (address != 0x40 && address != 0x60)
                {
                    return false;
                }

                _lastCommand = data[0];
                return true;
            }

            /// <summary>
            /// A refused address gives null rather than an empty array, and I2C turns that null
            /// into status 1. Otherwise the reply has count bytes, which must be at least 1, and
            /// all are zero except the first. For example, Write(0x40, {0x05}) followed by
            /// Read(0x40, 2) gives {1, 0}.
            /// </summary>
            public byte[] Read(byte address, int count)
            {
                if (address != 0x40 && address != 0x60)
                {
                    return null;
                }

                var reply = new byte[count];
                reply[0] = (byte)(_lastCommand == IdentifyCommand ? 1 : 0);
                return reply;
            }
        }

        /// <summary>
        /// A SpeedPort programmer on USB, answering the SDK's command frames: [command, 0, login
        /// handle, ...] out, [command, result, payload] back. Channel 0 is right, 1 left.
        /// </summary>
        private sealed class SimulatedSpeedPort : IHidDevice
        {
            /// <summary>
            /// Replies wait here in write order. Each Read takes the oldest one, and a Read with
            /// nothing queued returns null.
            /// </summary>
            private readonly Queue<byte[]> _replies = new Queue<byte[]>();

            /// <summary>
            /// This is keyed by the channel byte of an I2C frame. A channel without an entry gets
            /// status 1, like a refused address.
            /// </summary>
            public Dictionary<byte, II2CDevice> Channels { get; } = new Dictionary<byte, II2CDevice>();

            public string DevicePath => @"\\?\hid#vid_0000&pid_0000#SP0001#{00000000-0000-0000-0000-000000000000}";

            public byte[] Read() => _replies.Count > 0 ? _replies.Dequeue() : null;

            /// <summary>
            /// Every request queues exactly one reply, so a Read after each Write gets that
            /// request's answer. Unknown commands are still answered, with an empty payload.
            /// </summary>
            public void Write(byte[] request)
            {
                var command = request[0];
                byte[] payload;
                switch (command)
                {
                    case 0x04: payload = new byte[] { 0, 1 }; break; // login handle 1
                    case 0x06: payload = new byte[] { 0, 64 }; break; // largest reply
                    case 0x02: payload = new byte[] { 0, 1, 1, 2, 0, 3 }; break; // hardware 1, firmware 1.2.3
                    // This reply carries the characters SP0001, the serial number the SpeedPort
                    // test expects from GetSerialNumber.
                    case 0x15: payload = new byte[] { 0, 0, 6, (byte)'S', (byte)'P', (byte)'0', (byte)'0', (byte)'0', (byte)'1' }; break;
                    case 0x03: payload = new byte[] { 0, 1, 1 }; break; // logged in
                    case 0x31: payload = I2C(request, write: true); break;
                    case 0x32: payload = I2C(request, write: false); break;
                    default: payload = new byte[0]; break;
                }

                // The frame's second byte is always 0. An I2C failure shows up inside the payload
                // instead, at payload index 6, which is frame index 8.
                _replies.Enqueue(new byte[] { command, 0 }.Concat(payload).ToArray());
            }

            /// <summary>
            /// The request is parsed as follows: address at byte 4, a big-endian count in bytes 5
            /// and 6 (0x00, 0x02 gives 2), channel at byte 7, and for writes the data from byte 8
            /// on. The 9-byte block holds the status at index 6, with 0 for acknowledged and 1 for
            /// not.
            /// </summary>
            private byte[] I2C(byte[] request, bool write)
            {
                var address = request[4];
                var count = (request[5] << 8) | request[6];
                // TryGetValue leaves aid null for an unknown channel, and both branches below then
                // report status 1.
                Channels.TryGetValue(request[7], out var aid);
                var reply = new byte[9];
                if (write)
                {
                    // The status is 0 only when an aid sits on the channel and accepts the
                    // address. Take(count) forwards just the announced number of bytes.
                    reply[6] = (byte)(aid != null && aid.Write(address, request.Skip(8).Take(count).ToArray()) ? 0 : 1);
                    return reply;
                }

                var data = aid?.Read(address, count);
                reply[6] = (byte)(data == null ? 1 : 0);
                reply[7] = (byte)(count >> 8);
                reply[8] = (byte)count;
                // On failure, bytes 7 and 8 still echo the requested count, but no data follows.
                return reply.Concat(data ?? new byte[0]).ToArray();
            }
        }

        /// <summary>
        /// This is one channel record as the NOAHlink object lists it: the port goes into BD_ADDR,
        /// and the connection state is stored as its integer value.
        /// </summary>
        private sealed class NoahLinkChannel : INOAHlink_Ch
        {
            public NoahLinkChannel(string serialNo, string port, ConnectStatusEnum status)
            {
                SerialNo = serialNo;
                BD_ADDR = port;
                ConnectStatus = (int)status;
            }

            public string Name => "NOAHlink";

            public string SerialNo { get; }

            public string BD_ADDR { get; }

            public int ConnectStatus { get; }

            public string KernelVersion => "1.4";
        }

        [Fact]
        public async Task HiProAnswersAndReachesTheHearingAidOnEachChannel()
        {
            // Attached is reset in finally. The aids placed here are never cleared, so later tests
            // set the sides they depend on.
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, new SimulatedAid());
            ProgrammingBox.SetDevice((int)Side.Right, new SimulatedAid());
            try
            {
                var (responding, version) = await HiProWrapper.IsProgrammerRespondingAsync(Log);
                Assert.True(responding);
                // The serial number in the version answer must match the one the box reports.
                Assert.Equal(ProgrammingBox.SerialNumber, version.SerialNumber);

                using var hiPro = await HiProWrapper.ConnectAsync(Log);
                // InitializeAsync runs after ConnectAsync and before the channel calls below.
                await hiPro.InitializeAsync();
                foreach (var side in new[] { Side.Right, Side.Left })
                {
                    Assert.True(await hiPro.IsDeviceAttachedAsync(side));
                    await hiPro.WriteAsync(new[] { IdentifyCommand }, side);
                    Assert.True((await hiPro.ReadAsync(2, side))[0] > 0);
                }
            }
            finally
            {
                ProgrammingBox.Attached = false;
            }
        }

        [Fact]
        public async Task HiProWritesOnlyTheBytesFromTheGivenOffset()
        {
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, new SimulatedAid());
            try
            {
                using var hiPro = await HiProWrapper.ConnectAsync(Log);
                await hiPro.InitializeAsync();
                // Offset 1 skips the leading 0, so the aid's first byte is IdentifyCommand and the
                // read answers 1. Had the 0 been sent first, the read would give 0 and the assert
                // would fail.
                await hiPro.WriteAsync(new byte[] { 0, IdentifyCommand }, Side.Left, offset: 1);
                Assert.True((await hiPro.ReadAsync(2, Side.Left))[0] > 0);
            }
            finally
            {
                ProgrammingBox.Attached = false;
            }
        }

        // Detecting hearing aids: a channel with no hearing aid on it is reported empty once the detection has polled its line.
        [Fact(Timeout = 30000)]
        public async Task HiProReportsNoHearingAidOnAnEmptyChannel()
        {
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, new SimulatedAid());
            // Right is set to null explicitly, because
            // HiProAnswersAndReachesTheHearingAidOnEachChannel puts an aid there and never removes
            // it.
            ProgrammingBox.SetDevice((int)Side.Right, null);
            try
            {
                using var hiPro = await HiProWrapper.ConnectAsync(Log);
                await hiPro.InitializeAsync();
                Assert.False(await hiPro.IsDeviceAttachedAsync(Side.Right));
                Assert.True(await hiPro.IsDeviceAttachedAsync(Side.Left));
            }
            finally
            {
                ProgrammingBox.Attached = false;
            }
        }

        [Fact]
        public async Task SpeedPortIsListedLoggedInToAndReachesTheHearingAidOnItsChannel()
        {
            var speedPort = new SimulatedSpeedPort();
            // Only channel 0, the right side, carries an aid.
            speedPort.Channels[0] = new SimulatedAid();
            HidDeviceList.PlugIn(speedPort);
            ISpeedPortProgrammer programmer = SpeedPortProgrammer.Instance;
            try
            {
                // The plugged-in SpeedPort must be the only programmer listed.
                var devicePath = Assert.Single(programmer.GetProgrammers.Cast<string>());
                Assert.Equal("SP0001", programmer.GetSerialNumber(devicePath));

                // The handle comes from the 0x04 reply, which is 1. Ping, both I2C calls and
                // Logout take it.
                var loginHandle = programmer.Login(devicePath);
                Assert.True(programmer.Ping(loginHandle));
                // I2C access goes through the II2CProtocol side of the same singleton. The
                // arguments are handle, channel, address 0x40 and a flag, then either the data or,
                // for the read, 250 and a count of 2.
                var protocol = (II2CProtocol)programmer;
                Assert.True(protocol.I2CWrite(loginHandle, 0, 0x40, true, new[] { IdentifyCommand }));
                Assert.True(protocol.I2CRead(loginHandle, 0, 0x40, true, 250, 2)[0] > 0);
                Assert.True(programmer.Logout(loginHandle));
            }
            finally
            {
                HidDeviceList.Unplug(speedPort);
            }
        }

        [Fact]
        public void NoahLinkWiredIsListedThroughItsDriverButCannotBeOpenedWithoutTheDriverInstalled()
        {
            // The driver lists each channel; only available or connected ones are programmers, and
            // one listed twice is one programmer.
            var enumerator = new NoahLinkWiredEnumerator
            {
                CreateNoahLinkInstance = () => new NOAHlink(
                    new NoahLinkChannel("NL0001", "COM7", ConnectStatusEnum.csAvailable),
                    new NoahLinkChannel("NL0001", "COM7", ConnectStatusEnum.csAvailable),
                    new NoahLinkChannel("NL0002", "COM8", ConnectStatusEnum.csUnavailable))
            };

            var found = Assert.Single(enumerator.EnumerateNoahLinkProgrammers(Log, default));

            // The port number comes from the BD_ADDR string, with "COM7" giving 7. The name
            // matches the channel's Name.
            Assert.Equal(("NOAHlink", "NL0001", 7), (found.Name, found.SerialNumber, found.ComPort));
            Assert.Throws<PRINOZO.FCP.Programmers.ProgrammerException>(() => new NoahLinkI2C2Controller());
        }

        [Fact]
        public async Task WithoutAProgrammerPluggedInNoneAnswers()
        {
            // This only holds if the box is detached and no SpeedPort is plugged in, which the
            // other tests restore in finally.
            var (responding, _) = await HiProWrapper.IsProgrammerRespondingAsync(Log);

            Assert.False(responding);
            Assert.False(((ISpeedPortProgrammer)SpeedPortProgrammer.Instance).DetectProgrammer());
        }

        [Fact]
        public async Task AnAddressNoHearingAidAnswersIsNotAcknowledged()
        {
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, new SimulatedAid());
            var speedPort = new SimulatedSpeedPort();
            // The aids here sit on Left (HiPro) and channel 1 (SpeedPort). Both are then addressed
            // at 0x50, which SimulatedAid refuses.
            speedPort.Channels[1] = new SimulatedAid();
            HidDeviceList.PlugIn(speedPort);
            ISpeedPortProgrammer programmer = SpeedPortProgrammer.Instance;
            try
            {
                using (var hiPro = await HiProWrapper.ConnectAsync(Log))
                {
                    var nack = await Assert.ThrowsAsync<HiProException>(() => hiPro.WriteAsync(new[] { IdentifyCommand }, Side.Left, i2cAddress: 0x50));
                    // The HiPro error code must equal the box's no-acknowledge status.
                    Assert.Equal(ProgrammingBox.NoAcknowledgeStatus, nack.ErrorCode);
                }

                var loginHandle = programmer.Login(Assert.Single(programmer.GetProgrammers.Cast<string>()));
                // On the SpeedPort, the refusal arrives as status 1 in the read reply and must
                // surface as I2CNoAckException.
                Assert.Throws<I2CNoAckException>(() => ((II2CProtocol)programmer).I2CRead(loginHandle, 1, 0x50, true, 250, 2));
                Assert.True(programmer.Logout(loginHandle));
            }
            finally
            {
                HidDeviceList.Unplug(speedPort);
                ProgrammingBox.Attached = false;
            }
        }
    }
}
