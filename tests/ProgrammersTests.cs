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
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.FCP.Programmers.SpeedPort;
using PRINOZO.FCP.ProgrammerSDK.DotNetFramework.NoahLinkWired;
using WiredProgrammerBox;
using Xunit;

namespace ProFit.Tests.Programmers
{
    /// <summary>
    /// Job 8: wired programmers are found by their detectors, opened, and find and open the hearing
    /// aids on their channels. The programmers are the stand-ins in stubs/; the hearing aids are
    /// the simulated ones below.
    /// </summary>
    [Collection(nameof(ProgrammersTests))]
    public class ProgrammersTests
    {
        private const byte IdentifyCommand = 0x05;

        private static readonly ICategorizedLogger Log = Logger.Common().BindCategory(nameof(ProgrammersTests));

        private sealed class TestDataPath : ICommonDataPath
        {
            public string GetCommonDataPath() => System.IO.Path.GetTempPath();
        }

        /// <summary>
        /// A hearing aid on an I2C channel: it answers at the SSI address 0x40 and the debug port
        /// 0x60, and replies to the identify command with a non-zero first byte.
        /// </summary>
        private sealed class SimulatedAid : II2CDevice
        {
            private byte _lastCommand;

            public bool Write(byte address, byte[] data)
            {
                if (address != 0x40 && address != 0x60)
                {
                    return false;
                }

                _lastCommand = data[0];
                return true;
            }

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
            private readonly Queue<byte[]> _replies = new Queue<byte[]>();

            public Dictionary<byte, II2CDevice> Channels { get; } = new Dictionary<byte, II2CDevice>();

            public string DevicePath => @"\\?\hid#vid_0000&pid_0000#SP0001#{00000000-0000-0000-0000-000000000000}";

            public byte[] Read() => _replies.Count > 0 ? _replies.Dequeue() : null;

            public void Write(byte[] request)
            {
                var command = request[0];
                byte[] payload;
                switch (command)
                {
                    case 0x04: payload = new byte[] { 0, 1 }; break; // login handle 1
                    case 0x06: payload = new byte[] { 0, 64 }; break; // largest reply
                    case 0x02: payload = new byte[] { 0, 1, 1, 2, 0, 3 }; break; // hardware 1, firmware 1.2.3
                    case 0x15: payload = new byte[] { 0, 0, 6, (byte)'S', (byte)'P', (byte)'0', (byte)'0', (byte)'0', (byte)'1' }; break;
                    case 0x03: payload = new byte[] { 0, 1, 1 }; break; // logged in
                    case 0x31: payload = I2C(request, write: true); break;
                    case 0x32: payload = I2C(request, write: false); break;
                    default: payload = new byte[0]; break;
                }

                _replies.Enqueue(new byte[] { command, 0 }.Concat(payload).ToArray());
            }

            private byte[] I2C(byte[] request, bool write)
            {
                var address = request[4];
                var count = (request[5] << 8) | request[6];
                Channels.TryGetValue(request[7], out var aid);
                var reply = new byte[9];
                if (write)
                {
                    reply[6] = (byte)(aid != null && aid.Write(address, request.Skip(8).Take(count).ToArray()) ? 0 : 1);
                    return reply;
                }

                var data = aid?.Read(address, count);
                reply[6] = (byte)(data == null ? 1 : 0);
                reply[7] = (byte)(count >> 8);
                reply[8] = (byte)count;
                return reply.Concat(data ?? new byte[0]).ToArray();
            }
        }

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
        public async Task HiProFindsAndOpensTheHearingAidsOnBothChannels()
        {
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, new SimulatedAid());
            ProgrammingBox.SetDevice((int)Side.Right, new SimulatedAid());
            try
            {
                var programmers = await new HiProProgrammerDetector().DiscoverProgrammersAsync(Log, new TestDataPath());
                var programmer = Assert.Single(programmers);
                Assert.Equal(ProgrammerType.HiPro, programmer.ProgrammerType);

                using var connection = await programmer.OpenAsync(new TestDataPath());
                var devices = await connection.DiscoverDevicesAsync();
                Assert.Equal(new[] { Side.Right, Side.Left }, devices.Select(device => device.Side));

                using var deviceConnection = await devices.First().OpenAsync();
                Assert.True(await deviceConnection.IsConnectedAsync());
                Assert.True(await deviceConnection.IsZenrovioAidAsync());
            }
            finally
            {
                ProgrammingBox.Attached = false;
            }
        }

        [Fact]
        public async Task SpeedPortLogsInAndFindsOnlyTheChannelWithAHearingAid()
        {
            var speedPort = new SimulatedSpeedPort();
            speedPort.Channels[0] = new SimulatedAid();
            HidDeviceList.PlugIn(speedPort);
            try
            {
                var programmers = await new SpeedportProgrammerDetector().DiscoverProgrammersAsync(Log, new TestDataPath());
                var programmer = Assert.Single(programmers);
                Assert.Equal("SP0001", programmer.Serial);

                using var connection = await programmer.OpenAsync(new TestDataPath());
                Assert.True(await connection.PingAsync());
                var device = Assert.Single(await connection.DiscoverDevicesAsync());
                Assert.Equal(Side.Right, device.Side);

                using var deviceConnection = await device.OpenAsync();
                Assert.True(await deviceConnection.IsZenrovioAidAsync());
            }
            finally
            {
                HidDeviceList.Unplug(speedPort);
            }
        }

        [Fact]
        public async Task NoahLinkWiredIsFoundThroughItsDriverButCannotBeOpenedWithoutTheDriverInstalled()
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

            var programmers = await new NoahLinkWiredProgrammerDetector(enumerator).DiscoverProgrammersAsync(Log, new TestDataPath());

            var programmer = Assert.IsType<NoahLinkWiredProgrammer>(Assert.Single(programmers));
            Assert.Equal(("NOAHlink", "NL0001", 7), (programmer.Name, programmer.Serial, programmer.ComPort));
            await Assert.ThrowsAsync<ProgrammerException>(() => programmer.OpenAsync(new TestDataPath()));
        }
        [Fact]
        public async Task WithoutAProgrammerPluggedInNoneIsFound()
        {
            Assert.Empty(await new HiProProgrammerDetector().DiscoverProgrammersAsync(Log, new TestDataPath()));
            Assert.Empty(await new SpeedportProgrammerDetector().DiscoverProgrammersAsync(Log, new TestDataPath()));
        }

        [Fact]
        public void ASavedHiProIsRestoredAsTheSameProgrammer()
        {
            var saved = new HiProProgrammer(new HiProVersion { Name = "Programming box 2", SerialNumber = "000042", ComPort = "COM3", Version = "1.00", IsUsb = true });

            var restored = new HiProProgrammerDetector().DeserializeProgrammer(saved.Serialize());

            Assert.Equal(saved, restored);
            Assert.Equal("000042", restored.Serial);
        }

        [Fact]
        public async Task AWiredSideHasOneOpenConnectionAndAnUnansweredAddressIsANack()
        {
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, new SimulatedAid());
            ProgrammingBox.SetDevice((int)Side.Right, new SimulatedAid());
            try
            {
                var programmer = Assert.Single(await new HiProProgrammerDetector().DiscoverProgrammersAsync(Log, new TestDataPath()));
                using var connection = await programmer.OpenAsync(new TestDataPath());
                var device = await connection.DiscoverDeviceAsync(WiredAddresses.LeftChannel);

                var first = (PRINOZO.FCP.Programmers.Connection.IWiredDeviceConnection)await device.OpenAsync();
                await Assert.ThrowsAsync<System.ArgumentException>(() => device.OpenAsync());
                await Assert.ThrowsAsync<WiredDeviceI2CNackException>(() => first.SendAsync(new byte[] { IdentifyCommand }, 0x50));

                first.Dispose();
                using var second = await device.OpenAsync();
                Assert.True(await second.IsZenrovioAidAsync());
            }
            finally
            {
                ProgrammingBox.Attached = false;
            }
        }

        [Fact]
        public async Task ASpeedPortReadFromAnAddressNoAidAnswersIsANack()
        {
            var speedPort = new SimulatedSpeedPort();
            speedPort.Channels[1] = new SimulatedAid();
            HidDeviceList.PlugIn(speedPort);
            try
            {
                var programmer = Assert.Single(await new SpeedportProgrammerDetector().DiscoverProgrammersAsync(Log, new TestDataPath()));
                using var connection = await programmer.OpenAsync(new TestDataPath());
                var device = Assert.Single(await connection.DiscoverDevicesAsync());
                Assert.Equal(Side.Left, device.Side);

                using var deviceConnection = (PRINOZO.FCP.Programmers.Connection.IWiredDeviceConnection)await device.OpenAsync();
                await Assert.ThrowsAsync<WiredDeviceI2CNackException>(() => deviceConnection.ReceiveAsync(2, 0x50));
            }
            finally
            {
                HidDeviceList.Unplug(speedPort);
            }
        }
    }
}
