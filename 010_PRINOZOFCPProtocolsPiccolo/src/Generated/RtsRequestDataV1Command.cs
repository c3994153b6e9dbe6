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
    /// Command that asks the aid to send the results of a requested measurement; it needs
    /// capability bit 2 but has no protocol version check.
    /// </summary>
    internal class RtsRequestDataV1Command : IRtsRequestDataV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 2;
        public static byte ServiceId { get; } = 3;

        public static byte CmdId { get; } = 2;

        /// <summary>
        /// This is the only command here that is sent with the programming lock required.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        
        private readonly PRINOZO.Common.Logging.ICategorizedLogger? _logger;

        /// <inheritdoc/>
        public bool IsSupported { get; }

        public RtsRequestDataV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, PRINOZO.Common.Logging.ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;

            // Support depends only on the reported capabilities, with no protocol version cutoff.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Request CR-18 or SPO-8 to transmit results of the SpO2 or temperature measurement request
        /// </summary>
        public Task RequestDataAsync()
        {
            IPiccoloCommand<INullResponse> command = CreateCommand();
            _logger?.Debug("Executing RtsRequestDataV1()");

            // The command gets no response payload, so the task completes without a value.
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Create a command object for RtsRequestDataV1()
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug("Creating RtsRequestDataV1()");

            // Create command object

            var command = new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);

            return command;
        }

        /// <summary>
        /// Convert RtsRequestDataV1 command parameters to byte collection
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            List<byte> bytesList = new List<byte>
            {
                // convert property cmdId to bytes
                CmdId,

            };

            // The frame is the single command id byte with no parameters.
            return bytesList;
        }

        /// <summary>
        /// Convert bytes data to RtsRequestDataV1 command parameters
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // At least one byte is read without a length check, so an empty segment cannot be
            // decoded.
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException($@"Unexpected cmdId value");
            }

            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
#pragma warning restore 1587
