using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    /// <summary>
    /// A command to request the lpi version from the aid.
    /// </summary>
    /// <remarks>
    /// Use myPiccoloProtocol.Services.Programming.Lpi.GetVersionV1 instead.
    /// </remarks>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetVersionV1 instead.")]
    public class ReadParameterInterfaceVersionCommandFactory : IReadParameterInterfaceVersionCommandFactory
    {
        /// <summary>
        /// Gets the command code.
        /// </summary>
        public byte CommandCode { get; } = 0x40;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        public int CapabilityBitIndex { get; }

        /// <summary>
        /// The logger.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Creates this command.
        /// </summary>
        /// <returns>A command that can be sent via a packet handler.</returns>
        public IPiccoloCommand<ILogicalParameterInterfaceVersion> CreateCommand()
        {
            var formattedCommand = new[] { CommandCode };
            _logger.Debug(() => FormattableString.Invariant($"Creating get LPI version command: {formattedCommand.ToHexString(" ")}."));
            return new ExtendedPacketizationPiccoloCommand<ILogicalParameterInterfaceVersion>(
                                                                                             PiccoloServiceType.Programming,
                                                                                             formattedCommand,
                                                                                             false,
                                                                                             DecodeResponse);
        }

        /// <summary>
        /// Decodes a response from the aid.
        /// </summary>
        /// <param name="responseFromAid">The bytes composing the response (not including service code and length.</param>
        /// <param name="remainingBytes">The remaining bytes.</param>
        /// <returns>The decoded logical parameter interface version.</returns>
        private ILogicalParameterInterfaceVersion DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // The reply must hold at least six bytes: major, minor, sentinel size, length size,
            // and a two-byte maximum buffer size with the high byte first.
            var expectedResponseLength = 6;
            var responseAsList = (IReadOnlyList<byte>)responseFromAid;
            // A short reply throws before any field is read, so a truncated reply never produces a
            // partly built version.
            if (responseAsList.Count < expectedResponseLength)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned an invalid length field in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            // Bytes after the six fixed fields are handed back unread, so extra trailing data is
            // tolerated.
            remainingBytes = (responseFromAid).Skip(expectedResponseLength);
            var majorVersion = responseAsList[0];
            var minorVersion = responseAsList[1];
            var sentinelValueSize = responseAsList[2];
            var lengthSize = responseAsList[3];
            var maxBufferSize = responseAsList.GetUInt16(4, true);
            return new LogicalParameterInterfaceVersion(majorVersion, minorVersion, sentinelValueSize, lengthSize, maxBufferSize);
        }
    }
}
