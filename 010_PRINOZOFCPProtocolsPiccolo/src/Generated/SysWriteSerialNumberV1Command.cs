/*
 * Builds, sends and parses the Piccolo frame that writes the device serial number as a 20-byte
 * UTF-8 field. WriteSerialNumberAsync gets a command from CreateCommand, which checks support and
 * wraps the bytes from ToBytes, and passes it to the injected command processor. ToBytes and
 * FromBytes share one layout: command 16, sub-command 15, payload length 22, the two-byte id 1366,
 * then the 20-byte string field. Support is fixed at construction from capability bit 15.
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
    internal class SysWriteSerialNumberV1Command : ISysWriteSerialNumberV1Command
    {
        #region consts

        public const int CapabilityBitIndex = 15;

        #endregion consts

        #region static data

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 16;
        public static byte SubcmdId { get; } = 15;
        public static DeviceManufacturingDataIds Id { get; } = DeviceManufacturingDataIds.SerialNumber;

        #endregion static data

        #region IIsSupportedCommand implementation

        public bool IsSupported { get; }

        #endregion IIsSupportedCommand implementation

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired = true;

        public SysWriteSerialNumberV1Command(IPiccoloCommandProcessor commandProcessor, 
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Evaluated once; every later CreateCommand call throws when the bit was absent.
            IsSupported = capabilities.Contains(CapabilityBitIndex); 
        }

        /// <summary>
        /// Not async, so an unsupported device throws from this call before logging; unlike the key
        /// command, the value is logged in plain text.
        /// </summary>
        public Task WriteSerialNumberAsync(string serialNumber)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(serialNumber);
            _logger?.Debug($"Executing SysWriteSerialNumberV1(serialNumber: {serialNumber})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }


        /// <exception cref="PiccoloProtocolCommandException">Command not supported</exception>
        public IPiccoloCommand<INullResponse> CreateCommand(string serialNumber)
        {
            // Only support is checked; the string's length is left to ToBytes, which fits it into
            // the fixed 20-byte field.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating SysWriteSerialNumberV1(serialNumber: {serialNumber})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(serialNumber),true);
        }

        /// <remarks>
        /// Generated from 'sysWriteSerialNumberV1[ serialNumber[string] ]'
        /// </remarks>
        public static IReadOnlyList<byte> ToBytes(
            string serialNumber)
        {
            List<byte> bytes = new List<byte>() { 16, 15 };
            // 22 = 2 id bytes + 20 string bytes, which holds only if the field below is always
            // exactly 20 bytes long.
            byte payloadLengthByteIndex = 22;
            bytes.Add(payloadLengthByteIndex); // payload length placeholder

            bytes.AddRange(1366.ToBigEndianBytes(2)); // subCommandId

var serialNumberBytes = new List<byte>();
// Null and empty strings both produce an empty byte list, so they encode identically.
if (!string.IsNullOrEmpty(serialNumber))
{
 
serialNumberBytes.AddRange(System.Text.Encoding.UTF8.GetBytes(serialNumber));

}
 // TakeAndEnsureLength(20) is relied on to give exactly 20 bytes whatever the UTF-8 length; a
 // non-ASCII character takes more than one byte, so fewer than 20 characters may fit.
 bytes.AddRange(serialNumberBytes.TakeAndEnsureLength(20));

            return bytes;
        }

        /// <remarks>
        /// Generated from 'sysWriteSerialNumberV1[ serialNumber[string] ]'
        /// </remarks><exception cref="PiccoloProtocolCommandException">Unexpected cmdId value</exception><exception cref="PiccoloProtocolCommandException">Unexpected subcmdId value</exception><exception cref="PiccoloProtocolCommandException">Unexpected id value</exception>
        public static string FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Payload length excludes indices 0-2 and is used only to locate the remainder.
            byte payloadLength = bytes.Array[bytes.Offset + 2];

            //Validate SubcmdId
            if (bytes.GetUInt16(3, true) != 1366)
            {
                throw new PiccoloProtocolCommandException("Unexpected id value");
            }


// No trimming is done: whatever bytes fill the 20-byte field are decoded into the returned string,
// and a segment shorter than 25 bytes just yields a shorter string.
var serialNumberBytes = bytes.Skip(5).Take(20).ToArray();string serialNumber = System.Text.Encoding.UTF8.GetString(serialNumberBytes);
// Example: a 25-byte segment with payloadLength 22 has 25 > 25 false, so the remainder is the
// empty array; a 30-byte one leaves 5 bytes.
remainingBytes = bytes.Count > payloadLength + 3
                ? bytes.Skip(payloadLength + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;
            return serialNumber;
        }
    }
}
