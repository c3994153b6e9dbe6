using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;
using Xunit;

namespace ProFit.Tests.Piccolo
{
    /// <summary>
    /// How Piccolo commands are formed for the device and how the device's replies are parsed. The
    /// command processor and packet factory are not built yet (see the report), so the replies are
    /// handed to the commands as a processor hands them on: one length-prefixed reply after another.
    /// </summary>
    public class PiccoloTests
    {
        private static readonly ICategorizedLogger Log = DiscardCategorizedLogger.Common;

        /// <summary>A factory with its dependencies resolved by the component framework, as the program resolves them.</summary>
        private static T Resolved<T>(T factory)
        {
            DependencyResolver.Resolve(new object[] { factory, Log }, logger: Log);
            return factory;
        }

        [Fact]
        public void TheProtocolVersionAndTheDeviceCapabilitiesAreParsedFromChainedReplies()
        {
            var versionCommand = Resolved(new ReadProtocolVersionCommandFactory()).CreateCommand();
            var capabilitiesCommand = Resolved(new ReadDeviceCapabilitiesCommandFactory()).CreateCommand();
            var replies = new byte[] { 4, 3, 0, 7, 1, 2, 0b0000_1001, 0b0000_0001 };

            var version = versionCommand.DecodeResponse(replies, out var rest);
            var capabilities = capabilitiesCommand.DecodeResponse(rest.ToArray());

            Assert.Equal(PiccoloServiceType.Programming, versionCommand.Service);
            Assert.Equal(new byte[] { 0x03 }, versionCommand.CommandBytes);
            Assert.Equal(new byte[] { 0x01 }, capabilitiesCommand.CommandBytes);
            Assert.Equal(new Version(3, 0, 7, 1), version);
            Assert.Equal(new HashSet<int> { 0, 3, 8 }, capabilities);
        }

        [Fact]
        public void ReplyBytesLeftOverOrMissingAreRejected()
        {
            var capabilitiesCommand = Resolved(new ReadDeviceCapabilitiesCommandFactory()).CreateCommand();

            Assert.Throws<InvalidOperationException>(() => capabilitiesCommand.DecodeResponse(new byte[] { 1, 0xFF, 9 }));
            Assert.Throws<ArgumentOutOfRangeException>(() => capabilitiesCommand.DecodeResponse(new byte[] { 2, 0xFF }));
            Assert.Throws<InvalidOperationException>(() => Resolved(new ReadProtocolVersionCommandFactory()).CreateCommand().DecodeResponse(new byte[] { 3, 1, 2, 3 }));
        }

        [Fact]
        public void ACommandWithoutAReplyConsumesNothingAndADecoderThatLeavesTheRestUnsetIsReported()
        {
            var noReply = new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, new byte[] { 0x17, 0x00 }, false);
            var broken = new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming, new byte[] { 0x03 }, false,
                (ArraySegment<byte> reply, out ArraySegment<byte> rest) => { rest = default; return 0; });

            Assert.Null(noReply.DecodeResponse(new byte[] { 1, 5 }, out var rest));
            Assert.Equal(new byte[] { 1, 5 }, rest.ToArray());
            Assert.Throws<InvalidOperationException>(() => broken.DecodeResponse(new ArraySegment<byte>(new byte[] { 0 }), out _));
        }
    }
}
