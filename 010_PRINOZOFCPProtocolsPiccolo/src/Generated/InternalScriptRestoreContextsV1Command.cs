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
    /// Command that restores suspended script contexts, listing each context index as a single
    /// byte.
    /// </summary>
    internal class InternalScriptRestoreContextsV1Command : IInternalScriptRestoreContextsV1Command
    {
        /// <summary>The service number that identifies a specific service.</summary>
        public static byte ServiceId { get; } = 240;

        public static byte CmdId { get; } = 228;

        private readonly bool _isProgrammingLockRequired;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        
        private readonly PRINOZO.Common.Logging.ICategorizedLogger? _logger;

        public InternalScriptRestoreContextsV1Command(IPiccoloCommandProcessor commandProcessor, PRINOZO.Common.Logging.ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;
        }

        /// <summary>
        /// If script has been started and had suspended itself after changing context, restores buffer index's for the specified contexts and put these contexts back to active state. Otherwise, returns INVALID_COMMAND.
        /// </summary>
        public Task RestoreContextsAsync(byte count, IReadOnlyList<byte> contextIndices)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(count, contextIndices);
            _logger?.Debug($"Executing ScriptRestoreContextsV1(count: {count}, contextIndices: {contextIndices})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Create a command object for ScriptRestoreContextsV1(count, contextIndices)
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(byte count, IReadOnlyList<byte> contextIndices)
        {
            // A count of zero is rejected, so at least one context must be named.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(count, nameof(count), min: (byte)1, max: (byte)255);
            // Only null is checked here; the list length is never compared with count when
            // building the frame.
            contextIndices.ThrowIfNull(nameof(contextIndices));

            _logger?.Debug($"Creating ScriptRestoreContextsV1(count: {count}, contextIndices: {contextIndices})");

            // Create command object

            var command = new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(count, contextIndices), _isProgrammingLockRequired);

            return command;
        }

        /// <summary>
        /// Convert ScriptRestoreContextsV1 command parameters to byte collection
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte count, IReadOnlyList<byte> contextIndices)
        {
            List<byte> bytesList = new List<byte>
            {
                // convert property cmdId to bytes
                CmdId,

            };
            bytesList.AddRange(count.ToBigEndianBytes(sizeof(byte)));
            // The indices are written as given, one byte each, right after the count byte.
            bytesList.AddRange(contextIndices);

            return bytesList;
        }

        /// <summary>
        /// Convert bytes data to ScriptRestoreContextsV1 command parameters # FromBytes complex type of array of primitives PRINOZO.Common.ComponentFramework.CodeGen.Piccolo.SerializedEntities.BytesSequentialEntityType
        /// </summary>
        public static (byte count, IReadOnlyList<byte> contextIndices) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            byte count;
            byte[] contextIndices;

            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException($@"Unexpected cmdId value");
            }
            // The count byte gives how many index bytes follow it.
            count = bytes.Array[bytes.Offset + 1];
            // TakeRange may return fewer bytes than count when the input is short, and the check
            // below turns that into an error.
            contextIndices = bytes.TakeRange(2, 2 + count).ToArray();

            if (contextIndices.Length < count)
            {
                throw new ArgumentOutOfRangeException(nameof(contextIndices), $"Bytes count is less than expected array length {nameof(count)}.");
            }
            // The command occupies 2 + count bytes, so with count 3 the remaining bytes start at
            // offset 5.
            remainingBytes = bytes.Count > (2 + contextIndices.Length) ? bytes.Skip(2 + contextIndices.Length) : PiccoloProtocolExtensions.EmptyByteArray;

            return (count, contextIndices);
        }
    }
}
#pragma warning restore 1587
