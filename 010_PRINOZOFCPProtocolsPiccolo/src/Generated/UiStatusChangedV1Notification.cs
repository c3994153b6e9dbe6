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
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation of the UiControl.StatusChangedV1 notification
    /// </summary>
    internal class UiStatusChangedV1Notification : IUiStatusChangedV1Notification
    {
        /// <summary>
        /// The cmd_id this notification is received from the Piccolo
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        /// <summary>
        /// The subcmd_id this notification is received from the Piccolo
        /// </summary>
        public static byte SubcmdId { get; } = 0x1;

        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Deserializes the UiStatusChangedV1 notification from the provided byte array and returns the remaining byte array
        /// </summary>
        public UiStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Throws on a wrong group or subcmd id; CanDeserialize lets callers check first.
            var  (length, ready, featureInProgress, indicatorInProgress, gmrSensorActive, localUiReady) = FromBytes(rawBytes, out remainingBytes);
            // With bytes left over, only the prefix before them is copied and kept, so GetBytes
            // returns just this notification. With none left, the caller's list itself is kept,
            // not a copy.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

			Length = length;
			Ready = ready;
            FeatureInProgress = featureInProgress;
            IndicatorInProgress = indicatorInProgress;
            GmrSensorActive = gmrSensorActive;
            LocalUiReady = localUiReady;

        }


        /// <summary>
        /// Lenght in bytes
        /// </summary>
        public byte Length {get;}

		/// <summary>
		/// Ready state
		/// </summary>
		public bool Ready { get; }

		/// <summary>
		/// Feature in progress
		/// </summary>
		public bool FeatureInProgress { get; }

		/// <summary>
		/// Indicator in progress
		/// </summary>
		public bool IndicatorInProgress { get; }

		/// <summary>
		/// GMR Sensor active
		/// </summary>
		public bool GmrSensorActive { get; }

		/// <summary>
		/// Local UI ready
		/// </summary>
		public bool LocalUiReady { get; }

		/// <summary>
		/// Returns bytes as received from Piccolo. Changes made to notification after deserialization has no impact.
		/// </summary>
		public IReadOnlyList<byte> GetBytes()
        {
            // May be the same list instance passed to the constructor.
            return _rawBytes;
        }

		/// <summary>
		/// Returns the bytes representing the UiStatusChangedV1 notification
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool ready, bool featureInProgress, bool indicatorInProgress, bool gmrSensorActive, bool localUiReady)
		{			
			// Four bytes: group 6, event 1, length 1, then the status bit field.
			var bytes = new List<byte>();
			// ENS event group id (6 for UI)
			bytes.AddRange(((int)6).ToBigEndianBytes(1));
			// Event / Subcmd id
			bytes.Add(1);
			// Length
			byte length = 1;
			bytes.Add(length);
			//payload
            bytes.Add(((Func<byte>)(() =>
			{
				// Bits 0 to 4 follow parameter order; bits 5 to 7 stay zero.
				byte newValue = 0;
				if (ready)
				{
					newValue |= 1;  //Bit 0 b_ready Indicates whether the Piccolo is Ready or not. 
				}
				if (featureInProgress)
				{
					newValue |= (1 << 1);  //Bit 1 b_feature_in_progress 
				}
				if (indicatorInProgress)
				{
					newValue |= (1 << 2);  //Bit 2 b_indicator_in_progress 
				}
				if (gmrSensorActive)
				{
					newValue |= (1 << 3);  //Bit 3 b_gmr_sensor_active Flag to indicate that the GMR sensor is active 
				}
				if (localUiReady)
				{
					newValue |= (1 << 4);  //Bit 4 b_local_ui_ready Indicates that the local UI is ready, i.e. its backlight is active or colourful effect active 
				}
				return newValue;
			}))());

			return bytes;
		}

		/// <summary>
		/// Deserializes the UiStatusChangedV1 notification from the provided byte array and returns the remaining byte array
		/// </summary>
		public static (byte Length, bool Ready, bool FeatureInProgress, bool IndicatorInProgress, bool GmrSensorActive, bool LocalUiReady) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// Indexes without checking Count, so fewer than three bytes throw from the indexer
			// rather than with a protocol error.
			if (bytes[0] != 0x6)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes[1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			// Unlike the command parsers, the whole byte is taken as the length.
			var length = (byte) (bytes[2]);
            // A missing status byte makes every flag false.
            var ready = bytes.Count >= 4 && ((bytes[3] & (1 << 0)) != 0); 
            var featureInProgress = bytes.Count >= 4 && ((bytes[3] & (1 << 1)) != 0); 
            var indicatorInProgress = bytes.Count >= 4 && ((bytes[3] & (1 << 2)) != 0); 
            var gmrSensorActive = bytes.Count >= 4 && ((bytes[3] & (1 << 3)) != 0); 
            var localUiReady = bytes.Count >= 4 && ((bytes[3] & (1 << 4)) != 0); 
            // For a length of 1, remaining bytes start at index 4.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, ready, featureInProgress, indicatorInProgress, gmrSensorActive, localUiReady);
		}

		/// <summary>
		/// Determines if the given Piccolo response can be deserialized and returned as a UiStatusChangedV1 notification
		/// </summary>
		/// <param name="notification">The Piccolo notification to check</param>
		/// <returns>True when the Piccolo response is well-formed and can be deserialized; otherwise; False. </returns>
		public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			if (notification.GroupId != PiccoloEventGroupId.UserInterface)
			{
				return false;
			}

			if (notification.EventId != SubcmdId)
			{
				return false;
			}

			// Needs at least two argument bytes; the byte-list overload below needs four bytes
			// counted from the group id.
			if (notification.ArgumentBytes.Count < 2)
			{
				return false;
			}


			return true;
		}

		/// <summary>
		/// Determines if the given byte array can be deserialized and returned as a UiStatusChangedV1 notification
		/// </summary>
		/// <param name="bytes">The bytes to check</param>
		/// <returns>True when the bytes are well-formed and can be deserialized; otherwise; False. </returns>
		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			// Four bytes guarantee the header and status byte that FromBytes reads.
			if (bytes.Count < 4)
			{
				return false;
			}

			if (bytes[0] != 0x6)
			{
				return false;
			}

			if (bytes[1] != SubcmdId)
			{
				return false;
			}

			return true;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder(nameof(UiStatusChangedV1Notification) + '(');
			builder.Append($"SubcmdId: {SubcmdId}");
			builder.Append($", Length: {Length}");
			builder.Append($", Ready: {Ready}");
			builder.Append($", FeatureInProgress: {FeatureInProgress}");
			builder.Append($", IndicatorInProgress: {IndicatorInProgress}");
			builder.Append($", GmrSensorActive: {GmrSensorActive}");
			builder.Append($", LocalUiReady: {LocalUiReady}");
			builder.Append(')');
			return builder.ToString();
		}
	}

}
