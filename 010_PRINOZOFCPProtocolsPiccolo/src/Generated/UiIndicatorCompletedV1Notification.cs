using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Linq;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <remarks>
    /// 
    /// CmdId:      ENS
    /// SubCmdId:   5
    /// 
    /// @version 1
    /// 
    /// Byte Field: Length
    /// Description: The number of bytes contained in the structure
    /// Minimum value: 6
    /// Maximum value: 6
    /// 
    /// Byte Field: ReturnCode
    /// Description: UiEventReturnCode enumeration result code. This enumeration defines the result code for UI command status.
    /// Minimum value: 0
    /// Maximum value: 255
    /// 
    /// Byte Field: IndicatorId
    /// Description: IndicatorIds enumeration value. This enumeration defines the enumeration of all defined indicator IDs.
    /// Minimum value: 0
    /// Maximum value: 65535
    /// 
    /// Byte Field: RequestId
    /// Description: ID number used to associate the response with the originating connectorStatus command
    /// Minimum value: 0
    /// Maximum value: 255
    ///
    /// Severity: Info
    /// Typical command response to an indicateConnectorStatus
    ///
    /// </remarks>
    internal class UiIndicatorCompletedV1Notification : IUiIndicatorCompletedV1Notification
    {
	    /// <summary>
	    /// Holds the consumed bytes, either copied out when trailing data exists or the input list
	    /// itself when it does not.
	    /// </summary>
	    private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// The input begins with a 3-byte header: the event group, the subcommand 5, and the
        /// length. The payload follows it.
        /// </summary>
        public UiIndicatorCompletedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var returnCode, var indicatorId, var requestId) = FromBytes(rawBytes, out remainingBytes);
            
            // The remainder's Offset counts from the start of its own array, which the input list
            // starts at. This copies exactly the consumed bytes into a new array.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;

            ReturnCode = returnCode;
            IndicatorId = indicatorId;
            RequestId = requestId;

            // RequestId is a byte, so this check always passes.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, nameof(RequestId), 0, 255);
        }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// The number of bytes contained in the structure
        /// Minimum value: 6
        /// Maximum value: 6
        ///
        /// </summary>
        /// <value></value>
        public byte Length { get; }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// UiEventReturnCode enumeration result code. This enumeration defines the result code for UI command status.
        /// Minimum value: 0
        /// Maximum value: 255
        ///
        /// </summary>
        /// <value></value>
        public UiEventReturnCodes ReturnCode { get; }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// IndicatorIds enumeration value. This enumeration defines the enumeration of all defined indicator IDs.
        /// Minimum value: 0
        /// Maximum value: 65535
        /// Comment: 
        /// See IDD Appendix: 
        ///  IndicatorIds
        ///
        /// </summary>
        /// <value></value>
        public IndicatorIds IndicatorId { get; }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// ID number used to associate the response with the originating connectorStatus command
        /// Minimum value: 0
        /// Maximum value: 255
        ///
        /// </summary>
        /// <value></value>
        public byte RequestId { get; }

		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}

		/// <summary>
		/// Writes the length as 4, while the type comment lists 6; FromBytes sizes the structure
		/// from whatever this byte holds. The payload is return code (1 byte), indicator id (2
		/// bytes big-endian), and request id (1 byte).
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(UiEventReturnCodes returnCode, IndicatorIds indicatorId, byte requestId)
		{
			var bytes = new List<byte>();
			bytes.AddRange(((int)EnsEventGroupIds.UI).ToBigEndianBytes(1));
            bytes.Add((byte)5);
            var length = (byte)4;
            bytes.Add(length);
            bytes.AddRange(((int)returnCode).ToBigEndianBytes(1));
            bytes.AddRange(((int)indicatorId).ToBigEndianBytes(2));
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(requestId, (byte)1));

			return bytes;
		}

        /// <summary>
        /// Reads the group and subcommand bytes without a count check, so input shorter than 3
        /// bytes fails in the indexing; CanDeserialize guards against this.
        /// </summary>
        public static (byte length, UiEventReturnCodes returnCode, IndicatorIds indicatorId, byte requestId) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != (int)EnsEventGroupIds.UI)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != (Byte)SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var length = bytes[2];
            var returnCode = (UiEventReturnCodes) (bytes.Count < 4 ? (byte)0 : bytes[3]);
            // The indicator id is a big-endian 16-bit value at bytes 4 and 5, and reads as 0 if
            // those bytes are missing.
            var indicatorId = (IndicatorIds) (bytes.Count < 6 ? (ushort)0 : bytes.GetUInt16(4));
            var requestId = bytes.Count < 7 ? (byte)0 : bytes[6];

            // The structure spans 3 header bytes plus the length. With a length of 4 it is 7
            // bytes, and anything after that becomes the remainder.
            if (bytes.Count > length + 3)
            {
                remainingBytes = bytes.SliceArray(length + 3, bytes.Count - (length + 3));
            }
            else
            {
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }

            return (length, returnCode, indicatorId, requestId);
        }
        
		/// <summary>
		/// Argument bytes exclude the group and event id, so the length byte plus the 4 payload
		/// bytes needs 5 of them.
		/// </summary>
		public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			if (notification.GroupId != PiccoloEventGroupId.UserInterface)
			{
				return false;
			}

			if (notification.EventId != (Byte) SubcmdId)
			{
				return false;
			}

			if (notification.ArgumentBytes.Count < 5) // Header plus any non-strings in toplevel
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Requires the 3-byte header plus the 4-byte payload before the group and subcommand are
		/// checked, so FromBytes can read every field.
		/// </summary>
		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			if (bytes.Count < 7) // Don't count toplevel strings
			{
				return false;
			}
			if (bytes[0] != (int)EnsEventGroupIds.UI)
			{
				return false;
			}
			if (bytes[1] != (Byte)SubcmdId)
			{
				return false;
			}

			return true;
		}

        public override string ToString()
        {
            var builder = new StringBuilder(nameof(UiIndicatorCompletedV1Notification));
            builder.Append("(");
            builder.Append($"{nameof(SubcmdId)}: {SubcmdId}");
            builder.Append($", Length: {Length}");
            builder.Append($", ReturnCode: {ReturnCode}");
            builder.Append($", IndicatorId: {IndicatorId}");
            builder.Append($", RequestId: {RequestId}");
            builder.Append(")");
            return builder.ToString();
        }
        public static EnsEventGroupIds CmdId => EnsEventGroupIds.UI;
        public static Byte SubcmdId { get; } = 5;
    }
}
