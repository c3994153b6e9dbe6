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
    /// Interface to command <em>EnsGetSubscriptionsV1</em>, with local implementation.
    /// </summary>
    internal class EnsGetSubscriptionsV1Command : IEnsGetSubscriptionsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability bit index that indicates that the AID supports the <em>EnsGetSubscriptionsV1</em> command.
        /// </summary>
        public const int CapabilityBitIndex = 8;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        /// <summary>
        /// Indicates whether the AID supports the <em>EnsGetSubscriptionsV1</em> command.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandProcessor">The piccolo command processor to use.</param>
        /// <param name="capabilities">The AID capabilities.</param>
        /// <param name="logger">Optional logger.</param>
        public EnsGetSubscriptionsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes <em>EnsGetSubscriptionsV1</em>.
        /// </summary>
        /// <param name="groupId">The group id values are AfsStreamIdType for groupId 2 and ISS stream ids type for groupId 3.</param>
        public Task<ISet<int>> GetSubscriptionsAsync(EnsEventGroupIds groupId)
        {
            IPiccoloCommand<ISet<int>> command = CreateCommand(groupId);
            _logger?.Debug($"Executing EnsGetSubscriptionsV1(groupId: EnsEventGroupIds.{groupId})");
            return _commandProcessor.ExecuteCommandAsync<ISet<int>>(command);
        }

        /// <summary>
        /// Creates an <see cref="IPiccoloCommand"/>
        /// </summary>
        /// <param name="groupId">The group id values are AfsStreamIdType for groupId 2 and ISS stream ids type for groupId 3.</param>
        public IPiccoloCommand<ISet<int>> CreateCommand(EnsEventGroupIds groupId)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // The enum value is checked before serializing, so an undefined group never reaches
            // the device.
            if (!Enum.IsDefined(typeof(EnsEventGroupIds), groupId))
            {
                throw new ArgumentException($"Unsupported enum value {groupId}", nameof(groupId));
            }
            _logger?.Debug($"Creating EnsGetSubscriptionsV1(groupId: EnsEventGroupIds.{groupId})");
            // This response type turns the returned subscription bitmap into a set of bit indices.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(groupId), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serializes commands for <em>EnsGetSubscriptionsV1</em>.
        /// </summary>
        /// <param name="groupId">The group id values are AfsStreamIdType for groupId 2 and ISS stream ids type for groupId 3.</param>
        public static IReadOnlyList<byte> ToBytes(
            EnsEventGroupIds groupId)
        {
            List<byte> bytes = new()
            {
                CmdId,
                SubcmdId,
            };
            // The low nibble of this byte is the argument length; 2 covers the padding byte and
            // the group byte that follow.
            byte argumentByte0 = (2 << 0);
            bytes.Add(argumentByte0);
            // The padding keeps the group id at offset 4, which is where the decoder below reads
            // it.
            bytes.Add(0); // Padding byte.
            // The group id is written as a single byte, so an enum value above 255 would be
            // truncated.
            bytes.AddRange(((int)groupId).ToBigEndianBytes(1));
            return bytes;
        }

        /// <summary>
        /// De-serializes commands for <em>EnsGetSubscriptionsV1</em>.
        /// </summary>
        /// <param name="bytes">The raw bytes to de-serialize.</param>
        /// <param name="remainingBytes">
        /// Any remaining bytes in <paramref name="bytes"/> not used when de-serializing.
        /// </param>
        /// <returns>The group id values are AfsStreamIdType for groupId 2 and ISS stream ids type for groupId 3.</returns>
        public static EnsEventGroupIds FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array![bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Only the low nibble gives the length; the upper four bits are masked off and
            // ignored.
            byte optionalNotificationHeadLen = (byte)(bytes.Array![bytes.Offset + 2] & 0xF);
            // A message too short to hold the group byte decodes as 0, which then has to pass the
            // enum check below.
            EnsEventGroupIds groupId = (EnsEventGroupIds)(bytes.Count < 5 ? 0 : bytes.Array![bytes.Offset + 4]);
            if (!Enum.IsDefined(typeof(EnsEventGroupIds), groupId))
            {
                throw new ArgumentOutOfRangeException(nameof(groupId), $"Unsupported enum value {groupId}");
            }
            // Three fixed bytes (command, subcommand, length) plus the declared length; for the
            // usual length 2 the next message starts at offset 5.
            remainingBytes = bytes.Count > optionalNotificationHeadLen + 3 ? bytes.Skip(optionalNotificationHeadLen + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return groupId;
        }

        /// <summary>
        /// Serializer and de-serializer for command <em>EnsGetSubscriptionsV1</em>.
        /// </summary>
        /// <remarks>
        /// Returns a 128-bit bitmap indicating which notifications the core is subscribed to.
        /// Bit 0 is the LSb in the first byte, bit 127 is the MSb in the last byte.
        /// Subcommand available only when device is enrolled.
        /// Service command - no programming lock required.
        /// </remarks>
        public static byte ServiceId { get; } = (byte)PiccoloServiceType.Programming;
        public static byte CmdId { get; } = 25;
        public static byte SubcmdId { get; } = 8;
    }
}
