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
    /// Command that resumes a suspended script, sending a flags byte and a 24-bit file spec.
    /// </summary>
    internal class InternalScriptRestoreFileV1Command : IInternalScriptRestoreFileV1Command
    {
        /// <summary>The service number that identifies a specific service.</summary>
        public static byte ServiceId { get; } = 240;

        public static byte CmdId { get; } = 130;

        private readonly bool _isProgrammingLockRequired;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        
        private readonly PRINOZO.Common.Logging.ICategorizedLogger? _logger;

        public InternalScriptRestoreFileV1Command(IPiccoloCommandProcessor commandProcessor, PRINOZO.Common.Logging.ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;
        }

        /// <summary>
        /// If script is suspended, resumes it. Otherwise, returns INVALID_CMD.
        /// </summary>
        public Task RestoreFileAsync(byte flags, uint filespec)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(flags, filespec);
            _logger?.Debug($"Executing ScriptRestoreFileV1(flags: {flags}, filespec: {filespec})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Create a command object for ScriptRestoreFileV1(flags, filespec)
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(byte flags, uint filespec)
        {
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(flags, nameof(flags), min: (byte)0, max: (byte)255);
            // The upper bound 16777215 is 2^24 − 1, the largest value that fits in the three bytes
            // written for the file spec.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(filespec, nameof(filespec), min: (uint)0, max: (uint)16777215);

            _logger?.Debug($"Creating ScriptRestoreFileV1(flags: {flags}, filespec: {filespec})");

            // Create command object

            var command = new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(flags, filespec), _isProgrammingLockRequired);

            return command;
        }

        /// <summary>
        /// Convert ScriptRestoreFileV1 command parameters to byte collection
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte flags, uint filespec)
        {
            List<byte> bytesList = new List<byte>
            {
                // convert property cmdId to bytes
                CmdId,

            };
            bytesList.AddRange(flags.ToBigEndianBytes(sizeof(byte)));
            // Only the low three bytes are written, in big-endian order; for example, 0x010203
            // becomes 01 02 03.
            bytesList.AddRange(filespec.ToBigEndianBytes(3));

            return bytesList;
        }

        /// <summary>
        /// Convert bytes data to ScriptRestoreFileV1 command parameters
        /// </summary>
        public static (byte flags, uint filespec) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            byte flags;
            uint filespec;

            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException($@"Unexpected cmdId value");
            }
            flags = bytes.Array[bytes.Offset + 1];
            // The file spec is read back as a 24-bit value starting at the third byte.
            filespec = ((IReadOnlyList<byte>)bytes).GetUInt24(2);

            // The frame is a fixed five bytes: the id, the flags byte and three file spec bytes.
            remainingBytes = bytes.Count > 5 ? bytes.Skip(5) : PiccoloProtocolExtensions.EmptyByteArray;

            return (flags, filespec);
        }
    }
}
#pragma warning restore 1587
