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
    internal class AfsEraseLogV1Command : IAfsEraseLogV1Command, IIsSupportedCommand
    {
        #region Public Properties

        public bool IsSupported { get; }

        #endregion Public Properties

        #region Public Fields

        public const int CapabilityBitIndex = 19;

        #endregion Public Fields

        #region Public Constructors

        public AfsEraseLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion Public Constructors

        #region Public Methods

        public Task EraseLogAsync(LogFileIds fileId)
        {
            var command = CreateCommand(fileId);
            this._logger?.Debug("Executing AfsEraseLogV1(fileId: LogFileIds.{0})", fileId);
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(LogFileIds fileId)
        {
            if (!this.IsSupported) throw new PiccoloProtocolCommandException("Command not supported");


            this._logger?.Debug("Creating AfsEraseLogV1(fileId: LogFileIds.{0})", fileId);
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(fileId), this._isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(LogFileIds fileId)
        {
            var result = new List<byte>(1 + 2 + 1);
            result.Add(CmdId);
            result.AddRange(((int)fileId).ToBigEndianBytes(2));
            result.AddRange(((int)FileTypeId).ToBigEndianBytes(1));
            result.AddRange(new Byte[1] { 0 });
            return result;
        }

        public static LogFileIds FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            var fileId = bytes.GetUInt16(1);

            if (bytes.Array[bytes.Offset + 3] != (byte)FileTypeId) throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");

            remainingBytes = bytes.Count > 5 ? bytes.Skip(5) : PiccoloProtocolExtensions.EmptyByteArray;
            return (LogFileIds)fileId;
        }

        #endregion Public Methods

        #region Internal Properties

        public static Byte ServiceId => 2;
        public static Byte CmdId => 51;
        public static FileTypeIds FileTypeId => FileTypeIds.Log;

        #endregion Internal Properties

        #region Private Fields

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        #endregion Private Fields
    }
}
