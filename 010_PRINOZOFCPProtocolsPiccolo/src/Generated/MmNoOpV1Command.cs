using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Serialization;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// No-op request of the memory-logging service. The device reply carries no decoded value.
    /// </summary>
    internal class MmNoOpV1Command : IMmNoOpV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability index 0 gates this command. When it is missing, CreateCommand throws even
        /// though construction succeeds.
        /// </summary>
        public const int CapabilityBitIndex = 0;

        #region Public properties
        public bool IsSupported { get; }

        public static byte ServiceId { get; } = 2; // Service ID Ports
    public static byte CmdId { get; } = 27; // Command ID MmPackets
    public static byte SubcmdId { get; } = 0; // SubCommand ID NoOp
    #endregion

        #region Private fields
        /// <summary>
        /// This is never assigned, so the command is always built with false here.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        #endregion

        #region Constructor
		public MmNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            // Set the dependencies
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        #endregion

        #region Public methods
        public Task NoOpAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing MmNoOpV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion

        #region Command creation logic
        /// <summary>
        /// Creates a piccolo command instance that can be passed to the command processor for execution.
        /// </summary>
        /// <returns>Piccolo command instance for the generated command and given parameters.</returns>
        /// <exception cref="PiccoloProtocolCommandException">Command is not supported by the AID.</exception>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating MmNoOpV1()");
            // A null-response command type is used, so there is no decoder and no reply payload is
            // read.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts the command fields into the raw byte array format which is sent to the AID.
        /// </summary>
        /// <returns>Byte array representing the command that be sent to the AID.</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            var _bytes = new List<byte>();
            // CmdId encoding
            _bytes.Add(CmdId);
            // SubcmdId encoding
            _bytes.Add(SubcmdId);
            return _bytes;
        }

        /// <summary>
        /// There is no length check, so fewer than 2 bytes makes the array access throw.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
{
    if (bytes.Array[bytes.Offset] != CmdId)
    {
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
    }
    if (bytes.Array[bytes.Offset + 1] != SubcmdId)
    {
        throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
    }
    remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
}
        #endregion
    }
}
