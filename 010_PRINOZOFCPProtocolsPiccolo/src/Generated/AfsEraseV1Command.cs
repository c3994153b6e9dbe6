using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

// Auto-generated file - DO NOT EDIT!!

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsEraseV1Command : IAfsEraseV1Command, IIsSupportedCommand
    {
        #region Public Properties

        public bool IsSupported { get; }

        #endregion Public Properties

        #region Public Fields

        public const int CapabilityBitIndex = 31;

        #endregion Public Fields

        #region Public Constructors

        public AfsEraseV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion Public Constructors

        #region Public Methods

        public Task EraseAsync(System.UInt16 fileId, FileTypeIds fileTypeId, System.Boolean readActivePartition, System.UInt32 offset, System.UInt32 length)
        {
            var command = CreateCommand(fileId, fileTypeId, readActivePartition, offset, length);
            var mode = readActivePartition ? AfsOpenModesV1.Read : AfsOpenModesV1.Inactive;
            this._logger?.Debug("Executing AfsEraseV1(fileId: {0}, fileTypeId: FileTypeIds.{1}, mode: AfsOpenModesV1.{2}, offset: {3}, length: {4})", fileId, fileTypeId, mode, offset, length);
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(System.UInt16 fileId, FileTypeIds fileTypeId, System.Boolean readActivePartition, System.UInt32 offset, System.UInt32 length)
        {
            if (!this.IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(fileId, nameof(fileId), (System.UInt16)0, (System.UInt16)65535);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(offset, nameof(offset), (System.UInt32)0, (System.UInt32)16777215);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(length, nameof(length), (System.UInt32)0, (System.UInt32)16777215);

            var mode = readActivePartition ? AfsOpenModesV1.Read : AfsOpenModesV1.Inactive;

            this._logger?.Debug("Creating AfsEraseV1(fileId: {0}, fileTypeId: FileTypeIds.{1}, mode: AfsOpenModesV1.{2}, offset: {3}, length: {4})", fileId, fileTypeId, mode, offset, length);
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(fileId, fileTypeId, readActivePartition, offset, length), this._isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(System.UInt16 fileId, FileTypeIds fileTypeId, System.Boolean readActivePartition, System.UInt32 offset, System.UInt32 length)
        {
            var result = new List<byte>((1 + 2 + 1 + 1 + 3 + 3));
            result.Add(CmdId);
            result.AddRange(fileId.ToBigEndianBytes(2));
            result.AddRange(((int)fileTypeId).ToBigEndianBytes(1));

            var mode = readActivePartition ? AfsOpenModesV1.Read : AfsOpenModesV1.Inactive;
            result.AddRange(((int)mode).ToBigEndianBytes(1));
            result.AddRange((offset).ToBigEndianBytes(3));
            result.AddRange((length).ToBigEndianBytes(3));
            return result;
        }

        public static (System.UInt16 fileId, FileTypeIds fileTypeId, System.Boolean readActivePartition, System.UInt32 offset, System.UInt32 length) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            var fileId = bytes.GetUInt16(1);

            var fileTypeId = (FileTypeIds)bytes.Array[bytes.Offset + 3];

            var mode = (AfsOpenModesV1)bytes.Array[bytes.Offset + 4];
            var readActivePartition = (mode != AfsOpenModesV1.Inactive);

            var offset = bytes.GetUInt24(5);

            var length = bytes.GetUInt24(8);

            remainingBytes = bytes.Count > 11 ? bytes.Skip(11) : PiccoloProtocolExtensions.EmptyByteArray;
            return (fileId, fileTypeId, readActivePartition, offset, length);
        }

        #endregion Public Methods

        #region Internal Properties

        public static Byte ServiceId => 2;
        public static Byte CmdId => 57;

        #endregion Internal Properties

        #region Private Fields

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        #endregion Private Fields
    }
}
