using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

// Auto-generated file - DO NOT EDIT!!

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsCloseFileV1Command : IAfsCloseFileV1Command, IIsSupportedCommand
    {
        #region Public Properties

        public bool IsSupported { get; }

        #endregion Public Properties

        #region Public Fields

        public const int CapabilityBitIndex = 11;

        #endregion Public Fields

        #region Public Constructors

        public AfsCloseFileV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion Public Constructors

        #region Public Methods

        public Task CloseFileAsync()
        {
            var command = CreateCommand();
            this._logger?.Debug("Executing AfsCloseFileV1()");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!this.IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

            this._logger?.Debug("Creating AfsCloseFileV1()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), this._isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            var result = new List<byte>(1);
            result.Add(CmdId);
            return result;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        #endregion Public Methods

        #region Internal Properties

        public static Byte ServiceId => 2;
        public static Byte CmdId => 43;

        #endregion Internal Properties

        #region Private Fields

        private readonly bool _isProgrammingLockRequired = true;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        #endregion Private Fields
    }
}
