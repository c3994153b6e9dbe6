using PRINOZO.Common.Logging;
#nullable enable
#pragma warning disable 1587
/// <summary>
/// Generated using PRINOZO.Common.ComponentFramework.CodeGen tool
/// Version: 9.2.37-pre-g02ba44778b
/// Changes to this file may cause incorrect behavior and will be lost if the code is regenerated.
/// </summary>
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    /// <summary>
    /// Same as the V1 restore command, except that each context index is a big-endian 16-bit value.
    /// </summary>
    internal class InternalScriptRestoreContextsV2Command : IInternalScriptRestoreContextsV2Command
    {
        /// <summary>The service number that identifies a specific service.</summary>
        public static byte ServiceId { get; } = 240;

        public static byte CmdId { get; } = 231;

        private readonly bool _isProgrammingLockRequired;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        
        private readonly PRINOZO.Common.Logging.ICategorizedLogger? _logger;

        public InternalScriptRestoreContextsV2Command(IPiccoloCommandProcessor commandProcessor, PRINOZO.Common.Logging.ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;
        }

        /// <summary>
        /// If script has been started and had suspended itself after changing context, restores buffer index's for the specified contexts and put these contexts back to active state. Otherwise, returns INVALID_COMMAND.
        /// </summary>
        public Task RestoreContextsAsync(byte count, IReadOnlyList<ushort> contextIndices)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(count, contextIndices);
            _logger?.Debug($"Executing ScriptRestoreContextsV2(count: {count}, contextIndices: {contextIndices})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Create a command object for ScriptRestoreContextsV2(count, contextIndices)
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(byte count, IReadOnlyList<ushort> contextIndices)
        {
            // Count must be between 1 and 255; it is not checked against the number of items in
            // the list.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(count, nameof(count), min: (byte)1, max: (byte)255);
            contextIndices.ThrowIfNull(nameof(contextIndices));

            _logger?.Debug($"Creating ScriptRestoreContextsV2(count: {count}, contextIndices: {contextIndices})");

            // Create command object

            var command = new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(count, contextIndices), _isProgrammingLockRequired);

            return command;
        }

        /// <summary>
        /// Convert ScriptRestoreContextsV2 command parameters to byte collection
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte count, IReadOnlyList<ushort> contextIndices)
        {
            List<byte> bytesList = new List<byte>
            {
                // convert property cmdId to bytes
                CmdId,

            };
            bytesList.AddRange(count.ToBigEndianBytes(sizeof(byte)));

            List<byte> bytesList_contextIndices = new List<byte>();
            foreach (var contextIndices_item in contextIndices)
            {
                // Each index takes two bytes, high byte first; for example, 0x0102 is written as
                // 01 02.
                bytesList_contextIndices.AddRange(contextIndices_item.ToBigEndianBytes(sizeof(UInt16)));
            }
            bytesList.AddRange(bytesList_contextIndices);

            return bytesList;
        }

        /// <summary>
        /// Convert bytes data to ScriptRestoreContextsV2 command parameters # FromBytes complex type of array of primitives PRINOZO.Common.ComponentFramework.CodeGen.Piccolo.SerializedEntities.DoubleBytesSequentialEntityType
        /// </summary>
        public static (byte count, IReadOnlyList<ushort> contextIndices) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            byte count;
            ushort[] contextIndices;

            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException($@"Unexpected cmdId value");
            }
            count = bytes.Array[bytes.Offset + 1];

            var array_contextIndices = new List<ushort>();
            // The loop steps two bytes per index, starting after the one-byte command id and the
            // count byte.
            for (int index = 0; index < count * 2; index += 2)
            {
                // GetUInt16 takes an index relative to the segment, hence the two-byte header
                // offset; a short input makes this read fail rather than yield fewer items.
                array_contextIndices.Add(((IReadOnlyList<byte>)bytes).GetUInt16(index + 2));
            }
            contextIndices = array_contextIndices.ToArray();
            // Consumed length is 2 + 2 × count, so a count of 3 leaves the remaining bytes
            // starting at offset 8.
            remainingBytes = bytes.Count > (2 + (contextIndices.Length *2)) ? bytes.Skip(2 + (contextIndices.Length * 2)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (count, contextIndices);
        }
    }
}
#pragma warning restore 1587
