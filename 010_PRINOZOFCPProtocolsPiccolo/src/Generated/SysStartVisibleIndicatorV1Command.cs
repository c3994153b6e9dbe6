/*
 * Builds, sends and decodes the system-service command that starts a visible indicator for a
 * chosen feature and duration. StartVisibleIndicatorAsync calls CreateCommand, which refuses to
 * run unless the capability set given to the constructor held bit 63. It then encodes the request
 * with ToBytes and wraps it in an ExtendedPacketizationPiccoloCommand that carries
 * ResponseDecoder, so the processor's reply becomes a SysErrorCodes value. FromBytes reads an
 * encoded request back into its fields. The static ServiceId, CmdId and SubcmdId supply the header
 * values that encoding and decoding share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using static PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommand<PRINOZO.FCP.Protocols.Piccolo.Generated.SysErrorCodes>;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	////SYSTEM SERVICE

	/// <summary>
	/// SysStartVisibleIndicatorV1 fully implements the SysStartVisibleIndicator command for the Piccolo protocol (service ID 2, command ID 16 and sub-command ID 36).
	/// </summary>
	internal class SysStartVisibleIndicatorV1Command : ISysStartVisibleIndicatorV1Command, IIsSupportedCommand
	{
		/// <summary>
		/// The constructor looks for this index in the capability set; if it is absent, IsSupported
		/// is false and CreateCommand throws.
		/// </summary>
		public const int CapabilityBitIndex = 63;

		//***********************************************************************************
		//  MEMBERS
		//***********************************************************************************

		private readonly bool _isProgrammingLockRequired;

		private readonly IPiccoloCommandProcessor _commandProcessor;

		/// <summary>
		/// May be null; every use goes through ?., so logging is optional.
		/// </summary>
		private readonly ICategorizedLogger _logger;        

		public bool IsSupported { get; }

		//***********************************************************************************
		//  CTORS DTORS
		//***********************************************************************************
		         
		public SysStartVisibleIndicatorV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger @logger)
		{
			_commandProcessor = commandProcessor;
			_logger = @logger;
			// Support is decided once here, so changes to the capability set after construction
			// are not seen.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		//***********************************************************************************
		//  METHODS
		//***********************************************************************************


		/// <summary>
		/// StartVisibleIndicatorAsync will start a visible indicator for the desired time.
		/// </summary>
		/// <param name="feature">The desired visible indicator feature</param>
		/// <param name="duration">The desired duration (in milliseconds) for the visible indicator. 0 -> indicator can be turned off with command with duration 0.</param>
		/// <returns>Error code</returns>
		public Task<SysErrorCodes> StartVisibleIndicatorAsync(
			VisibleIndicatorFeatures feature,
			uint duration)
		{
			// CreateCommand runs before the log line, so an unsupported command throws before
			// anything is logged or sent.
			var command = CreateCommand(feature, duration);
			_logger?.Debug($"Executing SysStartVisibleIndicatorV1(feature: VisibleIndicatorFeatures.{feature}, duration: {duration})");
			return _commandProcessor.ExecuteCommandAsync(command);
		}

		/// <summary>
		/// Lets the command object call the static decoder with this instance's logger.
		/// </summary>
		private SysErrorCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

		/// <summary>
		/// The reply is a length byte followed by that many bytes, the first being the code; e.g.
		/// [1, 5, 0xAA] gives code 5 and leaves [0xAA] as remainingBytes.
		/// </summary>
		public static SysErrorCodes DecodeResponseFromAid(
			ArraySegment<byte> responseFromAid,
			out ArraySegment<byte> remainingBytes,
			ICategorizedLogger logger = null)
		{
			// An empty reply is rejected because at least the length byte is needed.
			if (responseFromAid.Count < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to SysStartVisibleIndicatorV1");
			}
			if (responseFromAid.Count < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SysStartVisibleIndicatorV1");
			}

			{
				// The declared length must fit in the reply: [3, 0] has count 2, which is under 4,
				// so it throws.
				var length = responseFromAid.Array[responseFromAid.Offset];
				if (responseFromAid.Count < length + 1)
				{ 
					throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for SysStartVisibleIndicatorV1");
				}
			}
			// A reply of just [0] passes the checks and yields code 0 instead of reading past the
			// end.
			var responseCode0 = responseFromAid.Count < 2 ? 0 : responseFromAid.Array[responseFromAid.Offset + 1];
			var responseCode = (SysErrorCodes)responseCode0;
			logger?.Debug($"Decoded SysStartVisibleIndicatorV1Response(returnCode: SysErrorCodes.{responseCode})");
			// Skips the length byte plus the bytes it counts, and at least one byte; if nothing
			// follows, the shared empty segment is returned.
			remainingBytes = responseFromAid.Count > Math.Max(1, responseFromAid.Array[responseFromAid.Offset] + 1) ? responseFromAid.Skip(Math.Max(1, responseFromAid.Array[responseFromAid.Offset] + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
			return responseCode;
		}
			
		/// <summary>
		/// Encode the command
		/// </summary>
		/// <param name="feature">The desired visible indicator feature</param>
		/// <param name="duration">The desired duration (in milliseconds) for the visible indicator. 0 -> indicator can be turned off with command with duration 0.</param>
		public IPiccoloCommand<SysErrorCodes> CreateCommand(
			VisibleIndicatorFeatures feature,
			uint duration)
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}
			duration.ThrowIfOutOfBounds(nameof(duration), (uint)0, (uint)uint.MaxValue);

			_logger?.Debug($"Creating SysStartVisibleIndicatorV1(feature: VisibleIndicatorFeatures.{feature}, duration: {duration})");
			return new ExtendedPacketizationPiccoloCommand<SysErrorCodes>(
				(PiccoloServiceType)ServiceId, 
				ToBytes(feature, duration), 
				_isProgrammingLockRequired,
				ResponseDecoder
				);
		}

		////SYSTEM SERVICE

		public static IReadOnlyList<byte> ToBytes(
			VisibleIndicatorFeatures feature,
			uint duration)
        {
            static IEnumerable<byte> FeatureBigEndianBytes(VisibleIndicatorFeatures feature) => ((int)feature).ToBigEndianBytes(1);
            static IEnumerable<byte> DurationBigEndianBytes(uint duration) => duration.ToBigEndianBytes(4);

            // The sub-command is written as the literal 36, the same value as SubcmdId.
            var data = new List<byte>
            {
                CmdId,
                36,
            };

            // Counts the bytes after the length byte: 1 for feature plus 4 for duration. For
            // example, feature 2 and duration 1000 encode as [16, 36, 5, 2, 0, 0, 3, 232].
            byte cmdLength = 5;
            {
                    data.Add(cmdLength);
                    data.AddRange(FeatureBigEndianBytes(feature));
                    data.AddRange(DurationBigEndianBytes(duration));
            }
            return data;
        }

		public static (byte length, VisibleIndicatorFeatures feature, uint duration) FromBytes(
			ArraySegment<byte> bytes,
			out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			// Only the low five bits of the length byte are kept, so length is in the range 0–31.
			byte length = (byte)(bytes.Array[bytes.Offset + 2] & 0b11111);
			int feature0;
			// Short buffers give feature 0 instead of throwing, but header bytes 0–2 are always
			// read.
			if (bytes.Count >= 4)
			{
				feature0 = bytes.Array[bytes.Offset + 3];
			}
			else
			{
				feature0 = 0;
			}
			var feature = (VisibleIndicatorFeatures)feature0;
			// Duration is read only when all eight bytes (header, feature and four duration bytes)
			// are present; otherwise it is 0.
			uint duration = bytes.Count < 8 ? 0 : bytes.GetUInt32(4, true);
			// Whatever follows the 3 header bytes plus length is handed back for further parsing.
			remainingBytes = bytes.Count > (length+3) ? bytes.Skip(length+ 3) : PiccoloProtocolExtensions.EmptyByteArray;
			return (length, feature, duration);
		}

		public static byte ServiceId { get; } = (byte)2;
		public static byte CmdId { get; } = (byte)16;
		public static byte SubcmdId { get; } = (byte)36;
	}
}
