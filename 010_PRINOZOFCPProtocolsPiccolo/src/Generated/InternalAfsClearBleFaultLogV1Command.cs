using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

// Auto-generated file - DO NOT EDIT!!

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalAfsClearBleFaultLogV1Command : IInternalAfsClearBleFaultLogV1Command, IIsSupportedCommand
    {
        #region Public Properties

        public bool IsSupported { get; }

        #endregion Public Properties

        #region Public Fields

        public const int CapabilityBitIndex = 25;

        #endregion Public Fields

        #region Public Constructors

        public InternalAfsClearBleFaultLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion Public Constructors

        #region Public Methods

        public Task ClearBleFaultLogAsync(System.UInt32 offset)
        {
            var command = CreateCommand(offset);
            this._logger?.Debug("Executing AfsClearBleFaultLogV1(offset: {0})", offset);
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(System.UInt32 offset)
        {
            if (!this.IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(offset, nameof(offset), (System.UInt32)0, (System.UInt32)16777215);

            this._logger?.Debug("Creating AfsClearBleFaultLogV1(offset: {0})", offset);
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(offset), this._isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(System.UInt32 offset)
        {
            var result = new List<byte>(1 + 2 + 1 + 1 + 3 + 3 + 8);
            result.Add(CmdId);
            result.AddRange(((int)FileId).ToBigEndianBytes(2));
            result.AddRange(((int)FileTypeId).ToBigEndianBytes(1));
            result.AddRange(((int)Mode).ToBigEndianBytes(1));
            result.AddRange((offset).ToBigEndianBytes(3));
            result.AddRange(((int)Length).ToBigEndianBytes(3));
            result.AddRange(Data);
            return result;
        }

        public static System.UInt32 FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            var fileId = bytes.GetUInt16(1);
            if (fileId != FileId) throw new PiccoloProtocolCommandException("Unexpected fileId value");

            if (bytes.Array[bytes.Offset + 3] != (byte)FileTypeId) throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            if (bytes.Array[bytes.Offset + 4] != (byte)Mode) throw new PiccoloProtocolCommandException("Unexpected mode value");

            var offset = bytes.GetUInt24(5);

            var length = bytes.GetUInt24(8);
            if (length != Length) throw new PiccoloProtocolCommandException("Unexpected length value");

            var data = bytes.TakeRange(11, 19).ToArray();
            if (data.Length < 8) throw new ArgumentOutOfRangeException(nameof(data), $"Bytes count is less than expected array length {8}.");
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != Data[i]) throw new PiccoloProtocolCommandException("Unexpected data array value");
            }

            remainingBytes = bytes.Count > 19 ? bytes.Skip(19) : PiccoloProtocolExtensions.EmptyByteArray;
            return offset;
        }

        #endregion Public Methods

        #region Internal Properties

        public static Byte ServiceId => 2;
        public static Byte CmdId => 38;
        public static ushort FileId => 16966;
        public static FileTypeIds FileTypeId => FileTypeIds.BleFaultLog;
        public static AfsOpenModesV1 Mode => AfsOpenModesV1.Write;
        public static UInt32 Length => 8;
        public static Byte[] Data => new byte[8];

        #endregion Internal Properties

        #region Private Fields

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        #endregion Private Fields
    }
}
