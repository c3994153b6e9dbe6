using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Xunit;

namespace ProFit.Tests.Piccolo
{
    public class PiccoloTests
    {
        private static readonly ICategorizedLogger Log = DiscardCategorizedLogger.Common;

        /// <summary>
        /// A hearing aid answering the Piccolo protocol through the program's packet transport: it
        /// joins a request's packets, splits the payload into commands by its own command table
        /// (some command ids are followed by a sub-command id) and answers each with its
        /// length-prefixed reply, back to back.
        /// </summary>
        private sealed class SimulatedPiccoloDevice : IPacketTransport
        {
            private readonly HashSet<(PiccoloServiceType, byte)> _withSubcommand = new HashSet<(PiccoloServiceType, byte)>();
            private readonly Dictionary<(PiccoloServiceType, byte, byte?), byte[]> _replies = new Dictionary<(PiccoloServiceType, byte, byte?), byte[]>();

            public List<Packet> Received { get; } = new List<Packet>();

            public SimulatedPiccoloDevice Answer(PiccoloServiceType service, byte command, byte? subcommand, params byte[] payload)
            {
                if (subcommand != null)
                    _withSubcommand.Add((service, command));
                _replies[(service, command, subcommand)] = new[] { (byte)payload.Length }.Concat(payload).ToArray();
                return this;
            }

            public Task<byte[]> ProcessPacketsAsync(IEnumerable<Packet> packets, CancellationToken cancellationToken = default)
            {
                var request = packets.ToList();
                Received.AddRange(request);
                var service = request[0].Header.Service;
                var payload = request.SelectMany(p => p.Payload).ToArray();
                var reply = new List<byte>();
                for (var i = 0; i < payload.Length;)
                {
                    var command = payload[i++];
                    byte? subcommand = _withSubcommand.Contains((service, command)) ? payload[i++] : (byte?)null;
                    reply.AddRange(_replies.TryGetValue((service, command, subcommand), out var answer) ? answer : new byte[] { 0 });
                }
                return Task.FromResult(reply.ToArray());
            }

            public event EventHandler<IPiccoloEventNotification> PiccoloEventReceived { add { } remove { } }
            public event EventHandler<IMultimodalNotification> MultimodalNotificationReceived { add { } remove { } }
            public event EventHandler<IIssBaseStreamV1Notification> IsochronousStreamResponseReceived { add { } remove { } }

            public async IAsyncEnumerable<IReadOnlyList<byte>> GetStreamAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
            {
                await Task.CompletedTask;
                yield break;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>Keeps the commands whose replies the services cache.</summary>
        private sealed class CachedCommands : ICacheableCommandRegistry
        {
            public List<ICommandWithCachedResponse> Commands { get; } = new List<ICommandWithCachedResponse>();

            public void RegisterCacheableCommand(ICommandWithCachedResponse command) => Commands.Add(command);
        }

        /// <summary>The command processor as the protocol factory joins it: the packet factory sized by the protocol's limits.</summary>
        private static PiccoloCommandProcessor Processor(IPacketTransport device) =>
            new PiccoloCommandProcessor(device, new PacketFactory(PiccoloProtocol.MaxPayloadPerServiceSizes, 493), Log);

        /// <summary>A device whose subsystem capability queries (each with sub-command 1) answer with no bits, except the ones given.</summary>
        private static SimulatedPiccoloDevice HearingAid(byte deviceCapabilities)
        {
            var device = new SimulatedPiccoloDevice().Answer(PiccoloServiceType.Supervisor, 0x05, 0x03);
            for (byte subsystem = 0x10; subsystem <= 0x1D; subsystem++)
                device.Answer(PiccoloServiceType.Programming, subsystem, 0x01);
            return device
            .Answer(PiccoloServiceType.Supervisor, 0x01, null, 0x03)
            .Answer(PiccoloServiceType.Programming, 0x01, null, deviceCapabilities)
            .Answer(PiccoloServiceType.Programming, 0x41, null, 0x00, 0x01)
            .Answer(PiccoloServiceType.Programming, 0x11, 0x01, 0x05)
            .Answer(PiccoloServiceType.Programming, 0x03, null, 3, 0, 7, 1);
        }

        [Fact]
        public async Task CapabilitiesAndProtocolVersionAreReadFromTheDevice()
        {
            var device = HearingAid(0b0000_1001);
            var processor = Processor(device);

            var capabilities = await PiccoloProtocolServices.GetCapabilitiesAsync(processor);
            var services = new PiccoloProtocolServices(new Version(3, 0), processor, capabilities, new CachedCommands(), Log, 493);
            var version = await services.Programming.Device.GetProtocolVersionV1.GetProtocolVersionAsync();

            Assert.Equal(new HashSet<int> { 0, 1 }, capabilities.SupervisorCapabilities);
            Assert.Equal(new HashSet<int> { 0, 3 }, capabilities.DeviceCapabilities);
            Assert.Equal(new HashSet<int> { 0, 2 }, capabilities.AudioCapabilities);
            Assert.Equal(new HashSet<int> { 8 }, capabilities.LpiCapabilities);
            Assert.Empty(capabilities.NfmiCapabilities);
            Assert.Equal(new Version(3, 0, 7, 1), version);
            // Capability queries of one service go out as one request; the version read is a request of its own.
            Assert.Equal(new byte[] { 0x21, 0x01, 0x11, 0x01 }, device.Received.First(p => p.Header.Service == PiccoloServiceType.Programming).Payload.Take(4));
            Assert.Equal(new byte[] { 0x03 }, device.Received.Last().Payload);
        }

        [Fact]
        public async Task TheProtocolVersionIsReadOnceUntilAReadIsForced()
        {
            var device = HearingAid(0b0000_1001);
            var processor = Processor(device);
            var services = new PiccoloProtocolServices(new Version(3, 0), processor, await PiccoloProtocolServices.GetCapabilitiesAsync(processor), new CachedCommands(), Log, 493);
            var versionRead = services.Programming.Device.GetProtocolVersionV1;

            await versionRead.GetProtocolVersionAsync();
            var sent = device.Received.Count;
            await versionRead.GetProtocolVersionAsync();
            Assert.Equal(sent, device.Received.Count);
            await versionRead.GetProtocolVersionAsync(forceRead: true);
            Assert.Equal(sent + 1, device.Received.Count);
        }

        [Fact]
        public async Task ACommandTheDeviceDoesNotSupportIsRefusedBeforeAnythingIsSent()
        {
            var device = HearingAid(0b0000_0001);
            var processor = Processor(device);
            var capabilities = await PiccoloProtocolServices.GetCapabilitiesAsync(processor);
            var services = new PiccoloProtocolServices(new Version(3, 0), processor, capabilities, new CachedCommands(), Log, 493);
            var sent = device.Received.Count;

            Assert.False(services.Programming.Device.GetProtocolVersionV1.IsSupported);
            await Assert.ThrowsAsync<PiccoloProtocolCommandException>(() => services.Programming.Device.GetProtocolVersionV1.GetProtocolVersionAsync());
            Assert.Equal(sent, device.Received.Count);
        }

        [Fact]
        public async Task ReplyBytesLeftOverOrMissingAreRejected()
        {
            var device = new SimulatedPiccoloDevice().Answer(PiccoloServiceType.Programming, 0x03, null, 3, 0, 7, 1, 9);
            var command = new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming, new byte[] { 0x03 }, false);
            var tooShort = new ArraySegment<byte>(new byte[] { 2, 0xFF });

            await Assert.ThrowsAsync<InvalidOperationException>(() => Processor(device).ExecuteCommandAsync(new ExtendedPacketizationPiccoloCommand<byte>(
                PiccoloServiceType.Programming, new byte[] { 0x03 }, false, (ArraySegment<byte> reply, out ArraySegment<byte> rest) => { rest = reply.Slice(5); return reply[1]; })));
            Assert.Throws<ArgumentOutOfRangeException>(() => command.DecodeResponse(tooShort, out _));
        }

        [Fact]
        public void PacketsSplitAtTheServicesPayloadLimitAndOneRequestKeepsToOneService()
        {
            var factory = new PacketFactory(new Dictionary<PiccoloServiceType, int> { [PiccoloServiceType.Programming] = 4 }, 16);
            var longCommand = new PiccoloCommand(PiccoloServiceType.Programming, Enumerable.Range(1, 10).Select(b => (byte)b).ToArray(), false);

            var packets = factory.CreatePackets(new IPiccoloCommand[] { longCommand }).ToList();

            Assert.Equal(new[] { 4, 4, 2 }, packets.Select(p => p.Payload.Count));
            Assert.Equal(new[] { true, true, false }, packets.Select(p => p.Header.IsIncompleteMultiPacketTransmission));
            Assert.Equal(longCommand.CommandBytes, packets.SelectMany(p => p.Payload));
            Assert.Throws<InvalidOperationException>(() => factory.CreatePackets(new IPiccoloCommand[]
            {
                longCommand, new PiccoloCommand(PiccoloServiceType.Supervisor, new byte[] { 1 }, false),
            }));
        }

        [Fact]
        public void ADecoderThatLeavesTheRemainingBytesUnsetIsReported()
        {
            var command = new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming, new byte[] { 0x03 }, false,
                (ArraySegment<byte> reply, out ArraySegment<byte> rest) => { rest = default; return 0; });

            Assert.Throws<InvalidOperationException>(() => command.DecodeResponse(new ArraySegment<byte>(new byte[] { 0 }), out _));
        }
    }
}
