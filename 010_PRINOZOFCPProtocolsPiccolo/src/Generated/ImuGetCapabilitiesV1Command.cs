/*
 * Wraps the IMU request that asks the device for its capability set, sent as the two bytes 0x15
 * 0x01 on service 0x02. Support is decided once in the constructor from the capability set passed
 * in. CreateCommand refuses to build the request when support is absent, so GetCapabilitiesAsync
 * throws before anything is logged or sent. The reply is turned into a set of integers by the
 * command object that CreateCommand returns, while FromBytes parses the request side by checking
 * the two header bytes and passing on what follows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("ReSharper", "RedundantUnnamedMemberInTupleCreation", Justification = "Reviewed. Suppression is OK here.")]
    internal class ImuGetCapabilitiesV1Command : IImuGetCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This command's position in the capability set; when the set contains 1, IsSupported is
        /// true.
        /// </summary>
        public const int CapabilityBitIndex = 1;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public ImuGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;

            this.IsSupported = capabilities.Contains(ImuGetCapabilitiesV1Command.CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            // Building first means an unsupported command throws here, before the debug log and
            // the processor call.
            var command = CreateCommand();
            this._logger?.Debug("Executing ImuGetCapabilitiesV1()");

            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug("Creating ImuGetCapabilitiesV1()");

            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                (PiccoloServiceType)ImuGetCapabilitiesV1Command.ServiceId,
                ToBytes(),
                this._isProgrammingLockRequired
            );
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // CmdId followed by SubcmdId, the same two bytes FromBytes checks.
            return new List<byte> { 0x15, 0x01 };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != ImuGetCapabilitiesV1Command.CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != ImuGetCapabilitiesV1Command.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Any bytes after the two header bytes are passed on; an input of exactly two bytes
            // gives an empty remainder.
            remainingBytes = bytes.Count <= 2 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(2);
        }

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x15;

        public static byte SubcmdId { get; } = 0x01;
    }
}
