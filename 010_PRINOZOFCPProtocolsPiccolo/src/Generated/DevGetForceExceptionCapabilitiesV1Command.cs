/*
 * Asks the device which force-exception kinds it supports and returns them as a set of integers.
 * The request is three bytes: command id 10 followed by 1015 as a 16-bit value, high byte first.
 * FromBytes checks both fields when it reads a request payload back. The set-of-ints command type
 * decodes the reply, so this class supplies no decoder and keeps no cache.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable is assigned but its value is never used

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetForceExceptionCapabilitiesV1Command : IDevGetForceExceptionCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability 42 must be in the set passed to the constructor, or CreateCommand refuses to
        /// build the request.
        /// </summary>
        public const int CapabilityBitIndex = 42;

        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 10;
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.ForceExceptionType;
        #region Constructors

        public DevGetForceExceptionCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion

        #region IsSupported members
        
        #endregion

        #region CreateCommand members
        
        #endregion

        
        #region GetForceExceptionCapabilities members

        /// <summary>
        /// The method is not async, so an unsupported capability throws directly from this call
        /// rather than inside the returned task.
        /// </summary>
        public Task<ISet<int>> GetForceExceptionCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing DevGetForceExceptionCapabilitiesV1()");
            // The processor's task is returned as is, so every call goes to the device.
            return _commandProcessor.ExecuteCommandAsync(command, default);
        }
        #endregion
        #region CreateCommand
        
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating DevGetForceExceptionCapabilitiesV1()");
            // No decoder delegate is passed here, unlike the single-value commands. The reply is
            // parsed by this command type itself.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        #endregion

        #region Command Payload Encoder/Decoder
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();
            bytes.Add(CmdId);
            // 1015 goes out as two bytes, high byte first, so the payload is three bytes long.
            bytes.AddRange(1015.ToBigEndianBytes(2));
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Verify that the cmdId is for the correct command
            var cmdId = bytes.Array[bytes.Offset];
            if (cmdId != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            // Offsets 1-2 hold the 16-bit item id, and any value other than 1015 is rejected.
            var enumItemId = bytes.GetUInt16(1, true);
            if (enumItemId != 1015)
            {
                throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            }
            // A well-formed payload is exactly 3 bytes, and anything beyond that is returned as
            // the remainder.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        #endregion
    }
}
