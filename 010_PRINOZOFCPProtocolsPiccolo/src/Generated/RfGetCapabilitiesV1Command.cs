/*
 * Builds the parameterless request that reads the device's capability set, and parses that request
 * back from bytes. IsSupported is fixed in the constructor from whether capability 1 appears in
 * the set passed in. GetCapabilitiesAsync creates the command, which throws if the capability is
 * unsupported, and hands it to the processor, whose task yields the set of ints.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    internal class RfGetCapabilitiesV1Command : IRfGetCapabilitiesV1Command, IIsSupportedCommand
    {
        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public const int CapabilityBitIndex = 1;

        public RfGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;

            this.IsSupported = capabilities.Contains(RfGetCapabilitiesV1Command.CapabilityBitIndex);
        }

        /// <inheritdoc />
        public bool IsSupported { get; }

        /// <inheritdoc />
        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            // CreateCommand throws synchronously when the command is unsupported, before the debug
            // line is written.
            var command = this.CreateCommand();
            this._logger?.Debug("Executing RfGetCapabilitiesV1()");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug("Creating RfGetCapabilitiesV1()");
            // No decoder delegate is passed; the command type itself fixes the ISet<int> result.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), this._isProgrammingLockRequired);
        }

        /// <summary>
        /// The payload is just group id 19 and command id 1, with no length byte because there are
        /// no parameters.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>
            {
                // Command Group Id
                19,
                // Command Id
                1
            };
        }

        /// <summary>
        /// Checks the two id bytes and sets remainingBytes to what follows them; for example, [19,
        /// 1, 7] leaves [7]. Nothing is returned because the request has no parameters.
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

        public static byte ServiceId { get; } = (byte)2;

        public static byte CmdId { get; } = (byte)19;

        public static byte SubcmdId { get; } = (byte)1;
    }
}
