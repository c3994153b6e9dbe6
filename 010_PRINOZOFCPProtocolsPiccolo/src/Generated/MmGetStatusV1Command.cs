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
    /// Get-status request of the memory-logging service. The device answers with a length byte
    /// followed by a flags byte whose bit 0 means ready.
    /// </summary>
    internal class MmGetStatusV1Command : IMmGetStatusV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The command is offered only when the device's capability set contains this index.
        /// </summary>
        public const int CapabilityBitIndex = 2;

        #region Public properties
        public bool IsSupported { get; }

        public static byte ServiceId { get; } = 2; // Service ID Ports
    public static byte CmdId { get; } = 27; // Command ID MmPackets
    public static byte SubcmdId { get; } = 2; // SubCommand ID GetStatus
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
		public MmGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            // Set the dependencies
            _commandProcessor = commandProcessor;
            _logger = logger;

            // When the capability is missing, construction still succeeds; CreateCommand throws
            // later instead.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Throws PiccoloProtocolCommandException before anything is sent if the device lacks the
        /// capability.
        /// </summary>
        public Task<bool> GetStatusAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing MmGetStatusV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion

        #region Private methods
        private bool ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        #endregion

        #region Public Static methods

        /// <summary>
        /// Decodes the raw bytes returned from the AID into the appropriate execute action return value.
        /// </summary>
        /// <param name="responseFromAid">Array segment containing the raw bytes returned from the AID.</param>
        /// <param name="remainingBytes">The array segment containing information about the unused bytes.</param>
        /// <param name="logger">An optional logger to be passed in.</param>
        /// <returns>Bool representing ready.</returns>
        public static bool DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // At least the length byte must be present before Length can be read.
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to MmGetStatusV1");
            }

            // Length
            var length = responseFromAid.Array[responseFromAid.Offset];

            // Verify Length
            if (responseFromAid.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for MmGetStatusV1");
            }

            // Ready
            var ready = responseFromAid.Count >= 2 && (responseFromAid.Array[responseFromAid.Offset + 1] & 0x1) != 0;
            logger?.Debug($"Decoded MmGetStatusV1Response(ready: {ready})");

            // Return the remaining bytes outside of this message
            remainingBytes = responseFromAid.Count > Math.Max(1, length + 1) ? responseFromAid.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return ready;
        }
        #endregion

        #region Command creation logic
        /// <summary>
        /// Creates a piccolo command instance that can be passed to the command processor for execution.
        /// </summary>
        /// <returns>Piccolo command instance for the generated command and given parameters.</returns>
        /// <exception cref="PiccoloProtocolCommandException">Command is not supported by the AID.</exception>
        public IPiccoloCommand<bool> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating MmGetStatusV1()");
            // The service type is the ServiceId byte cast to the enum, and ResponseDecoder turns
            // the reply into the ready flag.
            return new ExtendedPacketizationPiccoloCommand<bool>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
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
        /// There is no length check, so fewer than 2 bytes makes the array access throw. The two id
        /// checks run in order, so a wrong command id is reported first.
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
