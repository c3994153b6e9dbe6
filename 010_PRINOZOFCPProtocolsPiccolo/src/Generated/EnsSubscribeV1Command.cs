#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Interface to command <em>EnsSubscribeV1</em>, with local implementation.
    /// </summary>
    internal class EnsSubscribeV1Command : IEnsSubscribeV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability bit index that indicates that the AID supports the <em>EnsSubscribeV1</em> command.
        /// </summary>
        public const int CapabilityBitIndex = 5;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        /// <summary>
        /// Indicates whether the AID supports the <em>EnsSubscribeV1</em> command.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandProcessor">The piccolo command processor to use.</param>
        /// <param name="capabilities">The AID capabilities.</param>
        /// <param name="logger">Optional logger.</param>
        public EnsSubscribeV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes <em>EnsSubscribeV1</em>.
        /// </summary>
        /// <param name="subscribe">True to subscribe, false to unsubscribe.</param>
        /// <param name="groupId">
        /// The group id values are AfsStreamIdType for groupId 2 and ISS stream ids type for groupId 3.  Notification
        /// subscriptions are supported for all of the ISS stream IDs.
        /// </param>
        /// <param name="bitmap">
        /// A bitmap of 128 bits indicating which notifications to subscribe (or unsubscribe) to.  The byte ordering in
        /// the structure is least significant byte first.  1 refers to subscribing (or unsubscribing). 0 refers to
        /// no-change.
        /// </param>
        public Task SubscribeAsync(bool subscribe, SubscribeEventGroupIds groupId, IReadOnlyList<byte> bitmap)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(subscribe, groupId, bitmap);
            _logger?.Debug($"Executing EnsSubscribeV1(subscribe: {subscribe}, groupId: SubscribeEventGroupIds.{groupId}, bitmap: {bitmap.ToHexString(" ")})");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        /// <summary>
        /// Creates an <see cref="IPiccoloCommand"/>
        /// </summary>
        /// <param name="subscribe">True to subscribe, false to unsubscribe.</param>
        /// <param name="groupId">
        /// The group id values are AfsStreamIdType for groupId 2 and ISS stream ids type for groupId 3.  Notification
        /// subscriptions are supported for all of the ISS stream IDs.
        /// </param>
        /// <param name="bitmap">
        /// A bitmap of 128 bits indicating which notifications to subscribe (or unsubscribe) to.  The byte ordering in
        /// the structure is least significant byte first.  1 refers to subscribing (or unsubscribing). 0 refers to
        /// no-change.
        /// </param>
        public IPiccoloCommand<INullResponse> CreateCommand(bool subscribe, SubscribeEventGroupIds groupId, IReadOnlyList<byte> bitmap)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // The null check has to come before the log line, which formats the bitmap as hex.
            bitmap.ThrowIfNull(nameof(bitmap));
            _logger?.Debug($"Creating EnsSubscribeV1(subscribe: {subscribe}, groupId: SubscribeEventGroupIds.{groupId}, bitmap: {bitmap.ToHexString(" ")})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(subscribe, groupId, bitmap), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serializes commands for <em>EnsSubscribeV1</em>.
        /// </summary>
        /// <param name="subscribe">True to subscribe, false to unsubscribe.</param>
        /// <param name="groupId">
        /// The group id values are AfsStreamIdType for groupId 2 and ISS stream ids type for groupId 3.  Notification
        /// subscriptions are supported for all of the ISS stream IDs.
        /// </param>
        /// <param name="bitmap">
        /// A bitmap of 128 bits indicating which notifications to subscribe (or unsubscribe) to.  The byte ordering in
        /// the structure is least significant byte first.  1 refers to subscribing (or unsubscribing). 0 refers to
        /// no-change.
        /// </param>
        public static IReadOnlyList<byte> ToBytes(
            bool subscribe,
            SubscribeEventGroupIds groupId,
            IReadOnlyList<byte> bitmap)
        {
            List<byte> bytes = new()
            {
                CmdId,
                SubcmdId,
            };
            // The length counts the flags byte and group byte plus the bitmap; a 16-byte bitmap
            // gives 18.
            byte argumentByte0 = (byte)(bitmap.Count + 2);
            bytes.Add(argumentByte0);
            byte argumentByte1 = 0;
            if (subscribe)
            {
                // Bit 0 set means subscribe and clear means unsubscribe; bits set to 0 in the
                // bitmap are left unchanged either way.
                argumentByte1 |= (1 << 0);
            }
            bytes.Add(argumentByte1);
            bytes.AddRange(((int)groupId).ToBigEndianBytes(1));
            // The bitmap is sent exactly as given, least significant byte first, with no padding
            // or size check.
            bytes.AddRange(bitmap);
            return bytes;
        }

        /// <summary>
        /// De-serializes commands for <em>EnsSubscribeV1</em>.
        /// </summary>
        /// <param name="bytes">The raw bytes to de-serialize.</param>
        /// <param name="remainingBytes">
        /// Any remaining bytes in <paramref name="bytes"/> not used when de-serializing.
        /// </param>
        /// <returns>
        /// 0: The length of the arguments.
        /// 1: True to subscribe, false to unsubscribe.
        /// 2: The group id values are AfsStreamIdType for groupId 2 and ISS stream ids type for groupId 3.  Notification
        /// subscriptions are supported for all of the ISS stream IDs.
        /// 3: A bitmap of 128 bits indicating which notifications to subscribe (or unsubscribe) to.  The byte ordering in
        /// the structure is least significant byte first.  1 refers to subscribing (or unsubscribing). 0 refers to
        /// no-change.
        /// </returns>
        public static (byte argumentByte0Len, bool subscribe, SubscribeEventGroupIds groupId, IReadOnlyList<byte> bitmap) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array![bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // The whole length byte is kept, so an 18-byte length reads back as 18.
            byte argumentByte0Len = bytes.Array![bytes.Offset + 2];
            // The flags byte is optional; a missing byte decodes as unsubscribe.
            bool subscribe = bytes.Count >= 4 && (bytes.Array![bytes.Offset + 3] & (1 << 0)) != 0;
            // The group is not validated, so an unknown byte comes back as an undefined enum
            // value.
            SubscribeEventGroupIds groupId = (SubscribeEventGroupIds)(bytes.Count < 5 ? 0 : bytes.Array![bytes.Offset + 4]);
            // The bitmap is taken as the declared length minus the flags and group bytes; a
            // declared length below 2 gives a negative count.
            IReadOnlyList<byte> bitmap = bytes.Count < 5 ? Array.Empty<byte>() : bytes.Skip(5).Take(argumentByte0Len - 2).ToArray();
            // The next message starts after the three fixed bytes plus the declared argument
            // length.
            remainingBytes = bytes.Count > argumentByte0Len + 3 ? bytes.Skip(argumentByte0Len + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (argumentByte0Len, subscribe, groupId, bitmap);
        }

        /// <summary>
        /// Serializer and de-serializer for command <em>EnsSubscribeV1</em>.
        /// </summary>
        /// <remarks>
        /// Updates the AFS and ISS notification subscriptions.  Returns no result. Subcommand allowed without security (but unlock will override any state set in an unlocked state).  Subcommand available only when device is enrolled.
        /// Service command - no programming lock required.
        /// </remarks>
        public static byte ServiceId { get; } = (byte)PiccoloServiceType.Programming;
        public static byte CmdId { get; } = 25;
        public static byte SubcmdId { get; } = 5;
    }
}
