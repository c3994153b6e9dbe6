/*
 * Builds, sends and parses the frame that sets or clears a group of UI control flags, using
 * capability bit 17 and the V1a flag enum. SetControlFlagsAsync goes through CreateCommand, which
 * throws unless that capability was in the set given to the constructor. CreateCommand then wraps
 * the ToBytes frame in an extended-packetization command expecting a null response for the
 * processor to run. FromBytes decodes the same layout, rejects wrong cmd or subcmd ids and returns
 * whatever follows the frame.
 */
#pragma warning disable
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;  
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation of the UiControl.SetControlFlagsV1a command handler
    /// </summary>
    internal class UiSetControlFlagsV1aCommand : IUiSetControlFlagsV1aCommand, IIsSupportedCommand
    {
        /// <summary>
        /// Command bit index in capability bit mask.
        /// </summary>
        public const int CapabilityBitIndex = 17;
        /// <summary>
        /// Cast to PiccoloServiceType for the command wrapper; it is not written into the ToBytes
        /// frame.
        /// </summary>
        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 18;

        /// <summary>
        /// The wire ids 18 and 4 match the frame of the plain V1 variant, so FromBytes cannot tell
        /// the variants apart by id.
        /// </summary>
        public static byte SubcmdId { get; } = 4;

        private readonly IPiccoloCommandProcessor _commandProcessor;

		///<inheritdoc/>
		public bool IsSupported { get; }

		/// <summary>
		/// Never reassigned, so each built command asks for the programming lock.
		/// </summary>
		private readonly bool _isProgrammingLockRequired = true;
		private readonly ICategorizedLogger _logger;

		public UiSetControlFlagsV1aCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
			// Read once from the capability set; later changes to that set are not seen.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

        /// <summary>
        /// Sets the values of the specified control bit flags. Control bits not specified are not modified.
        /// </summary>
        public Task SetControlFlagsAsync(bool setBitsToOne, UiSetControlFlagsV1aControlFlags controlFlags)
        {
            // Creating first means an unsupported call throws before the Executing log line and
            // before the processor sees anything.
            var command = CreateCommand(setBitsToOne, controlFlags);
            _logger?.Debug($"Executing UiSetControlFlagsV1a(setBitsToOne: {setBitsToOne}, controlFlags: UiSetControlFlagsV1aControlFlags.{controlFlags})");
			return _commandProcessor.ExecuteCommandAsync(command);
        }

		/// <summary>
		/// Creates UiSetControlFlagsV1a command
		/// </summary>
		public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, UiSetControlFlagsV1aControlFlags controlFlags)
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

			_logger?.Debug($"Creating UiSetControlFlagsV1a(setBitsToOne: {setBitsToOne}, controlFlags: UiSetControlFlagsV1aControlFlags.{controlFlags})");
			// The frame is six bytes; setBitsToOne false with flags 0x0004 gives 18, 4, 3, 0,
			// 0x00, 0x04.
			return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType) ServiceId, ToBytes(setBitsToOne, controlFlags), _isProgrammingLockRequired);
		}

		/// <summary>
		/// Returns the bytes representing the UiSetControlFlagsV1a command
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, UiSetControlFlagsV1aControlFlags controlFlags)
		{
			// Length 3 covers the single mode byte and the two flag bytes that follow it.
			var bytes = new List<byte>
			{
				//cmd_id
				18,
				//subcmd_id
				4,
				//length
				(byte) (3),
				//payload
                ((Func<byte>)(() =>
				{
					byte newValue = 0;
					if (setBitsToOne)
					{
						// Bit 0 is the only bit placed in the mode byte.
						newValue |= 1;  //Bit 0 b_one 
					}
					return newValue;
				}))()
			};
            //payload
            bytes.AddRange(((int)controlFlags).ToBigEndianBytes(2));
			return bytes;
		}

		/// <summary>
		/// Deserializes the UiSetControlFlagsV1a command from the provided byte array and returns the remaining byte array
		/// </summary>
		public static (byte Length, bool SetBitsToOne, UiSetControlFlagsV1aControlFlags ControlFlags) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			// The third byte is masked to its low nibble, so 0x23 gives length 3.
			var length = (byte) (bytes.Array[bytes.Offset + 2] & 0x0F);
			// A segment shorter than four bytes yields false for the mode.
			var setBitsToOne = bytes.Count >= 4 && ((bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0); 
            // Fewer than six bytes leaves the flags at 0.
            var controlFlags = (UiSetControlFlagsV1aControlFlags) (bytes.Count >= 6 ? bytes.GetUInt16(4) : 0); 
            // The tail starts at offset length+3; with length 3, a nine-byte segment yields three
            // remaining bytes and a six-byte one yields the shared empty array.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, setBitsToOne, controlFlags);
		}
	}
}
