/*
 * Builds the request that asks for the visible indicator feature capabilities and returns them as
 * a set of ints. Support depends on capability bit 40 being in the set passed to the constructor.
 * The payload has no subcommand byte: it is command 0x0A followed by a two-byte queryable
 * enumeration id. Decoding of the reply is left to
 * ExtendedPacketizationPiccoloCommandReturningSetOfInts rather than to a decoder in this class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeEvident")]
    internal class
        SysGetVisibleIndicatorFeatureCapabilitiesV1Command : ISysGetVisibleIndicatorFeatureCapabilitiesV1Command,
            IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 40;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysGetVisibleIndicatorFeatureCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// When bit 40 is absent, CreateCommand throws synchronously, before the execution is
        /// logged.
        /// </summary>
        public Task<ISet<int>> GetVisibleIndicatorFeatureCapabilitiesAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug("Executing SysGetVisibleIndicatorFeatureCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysGetVisibleIndicatorFeatureCapabilitiesV1()");
            // No decoder is passed here; the command type itself produces the ISet<int> result.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId,
                ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Produces three bytes: 0x0A, then EnumItemId cast to int and written by ToBigEndianBytes
        /// as two bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>
            {
                CmdId,
            };
            bytes.AddRange(((int)EnumItemId).ToBigEndianBytes(2));
            return bytes;
        }

        /// <summary>
        /// Checks the shape that ToBytes writes: the command byte at index 0, and the
        /// VisibleIndicatorFeature id read by GetUInt16 from indices 1 and 2. Anything past those
        /// three bytes is returned as remainingBytes, or the empty array when nothing is left.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.GetUInt16(1) != (ushort)QueryableEnumerationDefinitionIds.VisibleIndicatorFeature)
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            remainingBytes =
                bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x0A;

        /// <summary>
        /// Fixed id of the enumeration being queried; it is the only variable part of the request
        /// layout.
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } =
            QueryableEnumerationDefinitionIds.VisibleIndicatorFeature;
    }
}
