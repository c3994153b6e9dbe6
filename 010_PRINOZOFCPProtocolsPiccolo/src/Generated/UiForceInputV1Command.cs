/*
 * Builds, sends and parses the UiForceInputV1 request, which applies a force on/off setting to a
 * local UI object. ForceInputAsync goes through CreateCommand, which checks the capability bit and
 * wraps the ToBytes payload in a command that expects no response data. FromBytes reverses that
 * payload for unpacking captured requests.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Command implementation for command UiForceInputV1.
    /// </summary>
    internal class UiForceInputV1Command : IUiForceInputV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 8;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 18;
        public static byte SubcmdId { get; } = 8;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public UiForceInputV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed when the object is built; CreateCommand reads it on every call.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        /// <inheritdoc/>
        public Task ForceInputAsync(LocalUiObjectIds objectId, bool force)
        {
            // The request is built before the log line, so an unsupported command throws before
            // "Executing" is logged.
            var command = CreateCommand(objectId, force);
            _logger?.Debug($"Executing UiForceInputV1(objectId: {nameof(LocalUiObjectIds)}.{objectId}, force: {force})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Creates the command object for <see cref="UiForceInputV1Command"/>.
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if this command is not supported.</exception>
        public IPiccoloCommand<INullResponse> CreateCommand(LocalUiObjectIds objectId, bool force)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported", null);
            }
            _logger?.Debug($"Creating UiForceInputV1(objectId: {nameof(LocalUiObjectIds)}.{objectId}, force: {force})");
            // The null-response command type means the returned Task carries no decoded value.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(objectId, force), _isProgrammingLockRequired);
        }

        /// <summary>
        /// The payload is six bytes: CmdId 18, SubcmdId 8, length 3, two bytes from the object id
        /// cast to int, then 1 for force or 0 otherwise.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(LocalUiObjectIds objectId, bool force)
        {
            var args = new List<byte>
            {
                CmdId,
                SubcmdId
            };

            byte argumentLength = 3;
            args.Add(argumentLength);
            args.AddRange(((int) objectId).ToBigEndianBytes(2));
            args.Add(force ? (byte) 1 : (byte) 0);
            return args;
        }

        /// <summary>
        /// Unpacks a byte array to the individual value type.
        /// </summary>
        public static (byte, LocalUiObjectIds, bool) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset+1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Only the low four bits of the third byte are used as the argument length.
            var cBytesInArgument = (byte) (bytes.Array[bytes.Offset+2] & 0x0f);
            // The object id is read from offsets 3 and 4, and only when at least 5 bytes exist; a
            // shorter buffer gives the default id.
            var objectId = bytes.Count >= 5 ? (LocalUiObjectIds) bytes.GetUInt16(3, true) : default(LocalUiObjectIds);
            // Force is true only for the exact byte value 1; 2 or 0xFF read as false, as does a
            // buffer shorter than 6 bytes.
            var force = bytes.Count >= 6 && bytes.Array[bytes.Offset+5] == 1;
            // Bytes past the three header bytes and the declared length go back as remainder, so a
            // request followed by others can be parsed in sequence.
            remainingBytes = bytes.Count > cBytesInArgument + 3 ? bytes.Skip(cBytesInArgument+3) : PiccoloProtocolExtensions.EmptyByteArray;

            return (cBytesInArgument, objectId, force);
        }
    }
}
