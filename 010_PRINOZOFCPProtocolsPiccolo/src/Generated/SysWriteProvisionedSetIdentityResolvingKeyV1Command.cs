/*
 * Builds, sends and parses the Piccolo frame that writes a 16-byte provisioned set identity
 * resolving key. A caller awaits WriteProvisionedSetIdentityResolvingKeyAsync, which gets a
 * command from CreateCommand and passes it to the injected command processor. CreateCommand checks
 * support and key length, then wraps the frame from ToBytes. The static ToBytes/FromBytes pair
 * share one layout: command 16, sub-command 15, a payload length byte, the two-byte id 1506, then
 * the key. Support is decided once at construction from the device capability set.
 */
using System.Collections.Generic;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Linq;

using System.Threading.Tasks;
using System.Threading;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <remarks>
    /// Requires programming lock
    /// </remarks>
    internal class SysWriteProvisionedSetIdentityResolvingKeyV1Command : ISysWriteProvisionedSetIdentityResolvingKeyV1Command
    {
        #region consts

        /// <summary>
        /// Bit looked up in the capability set passed to the constructor; unlike the other write
        /// commands here, this one uses bit 62, not 15.
        /// </summary>
        public const int CapabilityBitIndex = 62;

        #endregion consts

        #region static data

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 16;
        public static byte SubcmdId { get; } = 15;
        public static DeviceManufacturingDataIds Id { get; } = DeviceManufacturingDataIds.ProvisionedSetIdentityResolvingKey;

        #endregion static data

        #region IIsSupportedCommand implementation

        public bool IsSupported { get; }

        #endregion IIsSupportedCommand implementation

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired = true;

        public SysWriteProvisionedSetIdentityResolvingKeyV1Command(IPiccoloCommandProcessor commandProcessor, 
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Computed once, so a changed capability set after construction is not seen by this
            // instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex); 
        }

        /// <summary>
        /// Not marked async, so an unsupported command, a null key or a wrong length throws
        /// straight from this call rather than in the returned Task, and before the "Executing" log
        /// line. The log masks the key as ***.
        /// </summary>
        public Task WriteProvisionedSetIdentityResolvingKeyAsync(IReadOnlyList<byte> sirk)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(sirk);
            _logger?.Debug("Executing SysWriteProvisionedSetIdentityResolvingKeyV1(sirk: ***)");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }


        /// <exception cref="PiccoloProtocolCommandException">Command not supported</exception>
        public IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<byte> sirk)
        {
            // The support check comes first, so an unsupported device reports "Command not
            // supported" even when the key is null or the wrong size.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            sirk.ThrowIfNull("sirk");
            // Exactly 16 bytes are accepted; 15 or 17 both throw, despite the "at least / at most"
            // wording of the message.
            if (sirk.Count != 16)
            {
                throw new ArgumentOutOfRangeException("sirk", FormattableString.Invariant($"Invalid data length of '{sirk.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }

            _logger?.Debug("Creating SysWriteProvisionedSetIdentityResolvingKeyV1(sirk: ***)");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(sirk),true);
        }

        /// <remarks>
        /// Generated from 'sysWriteProvisionedSetIdentityResolvingKeyV1[ provisionedSetIdentityResolvingKey[byte[16]] ]'
        /// </remarks><exception cref="ArgumentOutOfRangeException">Invalid data length</exception>
        public static IReadOnlyList<byte> ToBytes(
            IReadOnlyList<byte> sirk)
        {
            List<byte> bytes = new List<byte>();

            // Frame layout: [0]=16 command, [1]=15 sub-command, [2]=payload length, [3..4]=id,
            // [5..20]=key, 21 bytes in all.
            bytes.Add(16);
bytes.Add(15);
// 18 is the number of bytes after the three header bytes: 2 id bytes + 16 key bytes.
byte payloadLengthByteIndex = 18;
bytes.Add(payloadLengthByteIndex); // payload length placeholder

// The id 1506 is written big-endian in two bytes, and FromBytes compares bytes 3-4 against the
// same value.
bytes.AddRange(1506.ToBigEndianBytes(2)); // subCommandId

// Repeated here because ToBytes is public and static and can be called without going through
// CreateCommand.
if (sirk.Count != 16)
            {
                throw new ArgumentOutOfRangeException("sirk", FormattableString.Invariant($"Invalid data length of '{sirk.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }
bytes.AddRange(sirk);

            return bytes;
        }

        /// <remarks>
        /// Generated from 'sysWriteProvisionedSetIdentityResolvingKeyV1[ provisionedSetIdentityResolvingKey[byte[16]] ]'
        /// </remarks><exception cref="PiccoloProtocolCommandException">Unexpected cmdId value</exception><exception cref="PiccoloProtocolCommandException">Unexpected subcmdId value</exception><exception cref="PiccoloProtocolCommandException">Unexpected id value</exception>
        public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Counts only the bytes after indices 0-2, which is why the remainder below skips
            // payloadLength + 3.
            byte payloadLength = bytes.Array[bytes.Offset + 2];

            //Validate SubcmdId
            if (bytes.GetUInt16(3, true) != 1506)
            {
                throw new PiccoloProtocolCommandException("Unexpected id value");
            }


// A segment shorter than 21 bytes yields an empty key instead of throwing; otherwise TakeRange(5,
// 21) takes the key bytes after the id.
byte[] sirk = (bytes.Count < 5 + 16) ? Array.Empty<byte>() : PiccoloProtocolExtensions.TakeRange(bytes, 5, 21).ToArray();
// Example: a 25-byte segment with payloadLength 18 has 25 > 21, so the last 4 bytes are returned
// as the remainder; a 21-byte segment gives the empty array.
remainingBytes = bytes.Count > payloadLength + 3
                ? bytes.Skip(payloadLength + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;
            return sirk;
        }
    }
}
