/*
 * Requests the device's set of multimodal capability indices. The constructor fixes IsSupported
 * from the capability set it is given. GetCapabilitiesAsync builds the request with CreateCommand
 * and passes it to the command processor, whose task yields the set of integers. ToBytes produces
 * the two-byte request frame, and FromBytes checks such a frame and returns what follows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal  class MmGetCapabilitiesV1Command : IMmGetCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// IsSupported is true only when the constructor's capability set contains this index.
        /// </summary>
        public const int CapabilityBitIndex = 1;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public MmGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            var command = CreateCommand();

            _logger?.Debug($"Executing MmGetCapabilitiesV1()");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating MmGetCapabilitiesV1()");

            // The frame goes into a command type whose result is a set of ints, so unlike the
            // control-flags command no decoder delegate is passed.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        public static byte ServiceId => 2;

        public static byte CmdId => 27;

        public static byte SubcmdId => 1;

        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>
                   {
                       CmdId,
                       SubcmdId
                   };
        }

        /// <summary>
        /// Only the two identifiers are checked and nothing else is decoded; reading them assumes
        /// the segment holds at least two bytes.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset+1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The tail after the two header bytes is returned, and a segment of exactly two bytes
            // yields the shared empty array.
            remainingBytes = bytes.Count > 2
                ? bytes.Skip(2)
                : PiccoloProtocolExtensions.EmptyByteArray;

        }
    }
}
