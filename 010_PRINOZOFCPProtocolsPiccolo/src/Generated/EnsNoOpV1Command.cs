#nullable enable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Interface to command <em>EnsNoOpV1</em>, with local implementation.
    /// </summary>
    internal class EnsNoOpV1Command : IEnsNoOpV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability bit index that indicates that the AID supports the <em>EnsNoOpV1</em> command.
        /// </summary>
        public const int CapabilityBitIndex = 0;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        /// <summary>
        /// Indicates whether the AID supports the <em>EnsNoOpV1</em> command.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandProcessor">The piccolo command processor to use.</param>
        /// <param name="capabilities">The AID capabilities.</param>
        /// <param name="logger">Optional logger.</param>
        public EnsNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability index 0 gates this command like any other; no capability is assumed.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes <em>EnsNoOpV1</em>.
        /// </summary>
        public Task NoOpAsync()
        {
            // The response carries no payload; completion of the task is the only signal that the
            // device answered.
            IPiccoloCommand<INullResponse> command = CreateCommand();
            _logger?.Debug("Executing EnsNoOpV1()");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        /// <summary>
        /// Creates an <see cref="IPiccoloCommand"/>
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug("Creating EnsNoOpV1()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serializes commands for <em>EnsNoOpV1</em>.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            )
        {
            // A test message made of just the command and subcommand bytes, with no argument
            // section.
            return new List<byte>()
            {
                CmdId,
                SubcmdId,
            };
        }

        /// <summary>
        /// De-serializes commands for <em>EnsNoOpV1</em>.
        /// </summary>
        /// <param name="bytes">The raw bytes to de-serialize.</param>
        /// <param name="remainingBytes">
        /// Any remaining bytes in <paramref name="bytes"/> not used when de-serializing.
        /// </param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // At least two bytes are required; fewer causes an index exception rather than a
            // protocol exception.
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array![bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Any bytes past the two identifiers are returned unread as the next message.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        /// <summary>
        /// Serializer and de-serializer for command <em>EnsNoOpV1</em>.
        /// </summary>
        /// <remarks>
        /// Test command (i.e. ENS is alive).  Returns no result.  Subcommand available only when device is enrolled.
        /// Service command - no programming lock required.
        /// </remarks>
        public static byte ServiceId { get; } = (byte)PiccoloServiceType.Programming;
        public static byte CmdId { get; } = 25;
        public static byte SubcmdId { get; } = 0;
    }
}
