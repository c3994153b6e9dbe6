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
    /// Interface to command <em>EnsSetWakeupPeriodV1</em>, with local implementation.
    /// </summary>
    internal class EnsSetWakeupPeriodV1Command : IEnsSetWakeupPeriodV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability bit index that indicates that the AID supports the <em>EnsSetWakeupPeriodV1</em> command.
        /// </summary>
        public const int CapabilityBitIndex = 7;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        /// <summary>
        /// Indicates whether the AID supports the <em>EnsSetWakeupPeriodV1</em> command.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandProcessor">The piccolo command processor to use.</param>
        /// <param name="capabilities">The AID capabilities.</param>
        /// <param name="logger">Optional logger.</param>
        public EnsSetWakeupPeriodV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes <em>EnsSetWakeupPeriodV1</em>.
        /// </summary>
        /// <param name="periodMins">The desired advertising time in minutes.</param>
        public Task SetWakeupPeriodAsync(byte periodMins)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(periodMins);
            _logger?.Debug($"Executing EnsSetWakeupPeriodV1(periodMins: {periodMins})");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        /// <summary>
        /// Creates an <see cref="IPiccoloCommand"/>
        /// </summary>
        /// <param name="periodMins">The desired advertising time in minutes.</param>
        public IPiccoloCommand<INullResponse> CreateCommand(byte periodMins)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // Every byte value already lies within 0 to 255, so this check cannot reject a value.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(periodMins, nameof(periodMins), (byte)0, (byte)255);
            _logger?.Debug($"Creating EnsSetWakeupPeriodV1(periodMins: {periodMins})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(periodMins), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serializes commands for <em>EnsSetWakeupPeriodV1</em>.
        /// </summary>
        /// <param name="periodMins">The desired advertising time in minutes.</param>
        public static IReadOnlyList<byte> ToBytes(
            byte periodMins)
        {
            List<byte> bytes = new()
            {
                CmdId,
                SubcmdId,
            };
            // The argument length is 1 because exactly one period byte follows.
            byte argumentByte0 = (1 << 0);
            bytes.Add(argumentByte0);
            // A single byte limits the period to the range 0 to 255 minutes.
            bytes.AddRange(periodMins.ToBigEndianBytes(1));
            return bytes;
        }

        /// <summary>
        /// De-serializes commands for <em>EnsSetWakeupPeriodV1</em>.
        /// </summary>
        /// <param name="bytes">The raw bytes to de-serialize.</param>
        /// <param name="remainingBytes">
        /// Any remaining bytes in <paramref name="bytes"/> not used when de-serializing.
        /// </param>
        /// <returns>The desired advertising time in minutes.</returns>
        public static byte FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array![bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // The length nibble, not the fixed size, decides where the next message starts, so
            // longer argument lists from a newer sender are skipped whole.
            byte argumentByte0Len = (byte)(bytes.Array![bytes.Offset + 2] & 0xF);
            // A message cut off before the period byte decodes as 0 rather than throwing.
            byte periodMins = bytes.Count < 4 ? (byte)0 : bytes.Array![bytes.Offset + 3];
            // With the usual length 1 the next message starts at offset 4, after command,
            // subcommand, length and period.
            remainingBytes = bytes.Count > argumentByte0Len + 3 ? bytes.Skip(argumentByte0Len + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return periodMins;
        }

        /// <summary>
        /// Serializer and de-serializer for command <em>EnsSetWakeupPeriodV1</em>.
        /// </summary>
        /// <remarks>
        /// Sets the background advertising period.
        /// Default is 15 minutes between advertising sessions.
        /// Subcommand available only when device is enrolled.
        /// Service command - no programming lock required.
        /// </remarks>
        public static byte ServiceId { get; } = (byte)PiccoloServiceType.Programming;
        public static byte CmdId { get; } = 25;
        public static byte SubcmdId { get; } = 7;
    }
}
