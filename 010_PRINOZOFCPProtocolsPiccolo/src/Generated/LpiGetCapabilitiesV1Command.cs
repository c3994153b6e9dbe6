using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation of the command LpiGetCapabilitiesV1.
    /// </summary>
    internal class LpiGetCapabilitiesV1Command : ILpiGetCapabilitiesV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x41;
        public bool IsSupported { get; }
        public const int CapabilityBitIndex = 1;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        #region Constructor

        public LpiGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // This command is itself gated on capability bit 1, so the capability set passed in
            // must already contain it.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion

        #region Methods

        /// <summary>
        /// LpiGetCapabilities allows the Synth Desktop to determine the set of LPI v2 commands supported by the AID - firmware must revert to v1 behavior on unsupported command.
        /// </summary>
        /// <returns></returns>
        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing LpiGetCapabilitiesV1()");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// LpiGetCapabilities allows the Synth Desktop to determine the set of LPI v2 commands supported by the AID - firmware must revert to v1 behavior on unsupported command.
        /// </summary>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug("Creating LpiGetCapabilitiesV1()");

            // This command variant decodes the reply into the int set itself, which is why no
            // ResponseDecoder is passed.
            return new PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandReturningSetOfInts
                ((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serialize from command members to bytes for a supported API.
        /// </summary>
        /// <returns></returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is only the command id with no arguments.
            return new List<byte>
            {
                0x41  // Cmd Id
            };
        }

        /// <summary>
        /// Deserialize from bytes to command members for a supported API.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {

            // Only the command id byte is checked, and everything after it is returned as the rest
            // of the buffer.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Get the subcommand specific bytes in the response.
            remainingBytes = bytes.Count > 1 ?
                bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;

        }

        #endregion
    }
}
