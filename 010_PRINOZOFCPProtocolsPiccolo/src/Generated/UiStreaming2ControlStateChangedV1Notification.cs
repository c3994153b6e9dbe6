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
    /// Implementation of the UiControl.Streaming2ControlStateChangedV1 notification
    /// </summary>
    internal class UiStreaming2ControlStateChangedV1Notification : IUiStreaming2ControlStateChangedV1Notification
    {
        /// <summary>
        /// The cmd_id this notification is received from the Piccolo
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        /// <summary>
        /// The subcmd_id this notification is received from the Piccolo
        /// </summary>
        public static byte SubcmdId { get; } = 0x9;

        /// <summary>
        /// The objectId field value for this notification
        /// </summary>
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.Streaming2Control;

        /// <summary>
        /// Holds only this notification's bytes, never any trailing data.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Deserializes the UiStreaming2ControlStateChangedV1 notification from the provided byte array and returns the remaining byte array
        /// </summary>
        public UiStreaming2ControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Throws on a wrong group id, subcmd id or object id.
            var  (length, txPresent, silentStreamActive, leaLowBandwidthMode, broadcastDevice, bisSyncSuspended, broadcastState, (streamType, deviceListIndex)) = FromBytes(rawBytes, out remainingBytes);
            // Trims trailing bytes the same way as the UI status notification; with none left, the
            // caller's list is kept as is.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

			Length = length;
			TxPresent = txPresent;
            SilentStreamActive = silentStreamActive;
            LeaLowBandwidthMode = leaLowBandwidthMode;
            BroadcastDevice = broadcastDevice;
            BisSyncSuspended = bisSyncSuspended;
            BroadcastState = broadcastState;
            StreamType = streamType;
            DeviceListIndex = deviceListIndex;
			// Every byte value passes this 0x00 to 0xFF range check.
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(DeviceListIndex, nameof(DeviceListIndex), 0x00, 0xFF);

        }


        /// <summary>
        /// Lenght in bytes
        /// </summary>
        public byte Length {get;}

		/// <summary>
		/// TX Present
		/// </summary>
		public bool TxPresent { get; }

		public bool SilentStreamActive { get; }

		/// <summary>
		/// LE Audio low bandwidth mode
		/// </summary>
		public bool LeaLowBandwidthMode { get; }

		/// <summary>
		/// Broadcaster Device
		/// </summary>
		public bool BroadcastDevice { get; }

		/// <summary>
		/// BIS sync Suspended
		/// </summary>
		public bool BisSyncSuspended { get; }

		/// <summary>
		/// Auracast broadcast state
		/// </summary>
		public AuracastBroadcastStates BroadcastState { get; }

		/// <summary>
		/// Auracast stream type
		/// </summary>
		public StreamTypesV2 StreamType { get; }

		/// <summary>
		/// ldIdx
		/// </summary>
		public byte DeviceListIndex { get; }

		/// <summary>
		/// Returns bytes as received from Piccolo. Changes made to notification after deserialization has no impact.
		/// </summary>
		public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

		/// <summary>
		/// Returns the bytes representing the UiStreaming2ControlStateChangedV1 notification
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool txPresent, bool silentStreamActive, bool leaLowBandwidthMode, bool broadcastDevice, bool bisSyncSuspended, AuracastBroadcastStates broadcastState, StreamTypesV2 streamType, byte deviceListIndex)
		{			
			// Nine bytes: group 6, event 9, length 6, two-byte object id 24, bit field, broadcast
			// state, stream type, device list index.
			var bytes = new List<byte>();
			// ENS event group id (6 for UI)
			bytes.AddRange(((int)6).ToBigEndianBytes(1));
			// Event / Subcmd id
			bytes.Add(9);
			// Length
			byte length = 6;
			bytes.Add(length);
			// ObjectId
			bytes.AddRange(((int)24).ToBigEndianBytes(2));
			//payload
            bytes.Add(((Func<byte>)(() =>
			{
				// Bit 0 is never set; flags occupy bits 1 to 5.
				byte newValue = 0;
				if (txPresent)
				{
					newValue |= (1 << 1);  //Bit 1 b_tx_present 
				}
				if (silentStreamActive)
				{
					newValue |= (1 << 2);  //Bit 2 b_silent_stream_active 
				}
				if (leaLowBandwidthMode)
				{
					newValue |= (1 << 3);  //Bit 3 b_lea_low_bandwidth_mode LE Audio low bandwidth mode, aka. "Standby mode" 
				}
				if (broadcastDevice)
				{
					newValue |= (1 << 4);  //Bit 4 b_broadcast_device Broadcaster Device Is this device currently broadcasting 
				}
				if (bisSyncSuspended)
				{
					newValue |= (1 << 5);  //Bit 5 b_bis_sync_suspended BIS sync Suspended 
				}
				return newValue;
			}))());
            // Single bytes, so enum values must fit in 0 to 255.
            bytes.AddRange(((int)((uint)broadcastState)).ToBigEndianBytes(1));
            bytes.AddRange(((int)((uint)streamType)).ToBigEndianBytes(1));
            bytes.AddRange((deviceListIndex).ToBigEndianBytes(1));
			return bytes;
		}

		/// <summary>
		/// Deserializes the UiStreaming2ControlStateChangedV1 notification from the provided byte array and returns the remaining byte array
		/// </summary>
		public static (byte Length, bool TxPresent, bool SilentStreamActive, bool LeaLowBandwidthMode, bool BroadcastDevice, bool BisSyncSuspended, AuracastBroadcastStates BroadcastState, (StreamTypesV2 StreamType, byte DeviceListIndex)) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes[0] != 0x6)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}

			if (bytes[1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			// Read whole, not masked to four bits as the command parsers do.
			var length = (byte) (bytes[2]);
			// Object id is two bytes at offsets 3 and 4; fewer than five bytes fail here before
			// any optional field.
			if (bytes.GetUInt16(3) != 24)
			{
				throw new PiccoloProtocolCommandException("Unexpected objectId value");
			}

            var txPresent = bytes.Count >= 6 && ((bytes[5] & (1 << 1)) != 0); 
            var silentStreamActive = bytes.Count >= 6 && ((bytes[5] & (1 << 2)) != 0); 
            var leaLowBandwidthMode = bytes.Count >= 6 && ((bytes[5] & (1 << 3)) != 0); 
            var broadcastDevice = bytes.Count >= 6 && ((bytes[5] & (1 << 4)) != 0); 
            var bisSyncSuspended = bytes.Count >= 6 && ((bytes[5] & (1 << 5)) != 0); 
            // Missing trailing fields become 0 rather than throwing.
            var broadcastState = (AuracastBroadcastStates) (bytes.Count >= 7 ? bytes[6] : 0); 
            var streamType = (StreamTypesV2) (bytes.Count >= 8 ? bytes[7] : 0); 
			byte deviceListIndex = bytes.Count < 9 ? (byte)0 : bytes[8];
            // For length 6 this is the data after byte 9.
            remainingBytes = bytes.Count > length + 3 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, txPresent, silentStreamActive, leaLowBandwidthMode, broadcastDevice, bisSyncSuspended, broadcastState, (streamType, deviceListIndex));
		}

		/// <summary>
		/// Determines if the given Piccolo response can be deserialized and returned as a UiStreaming2ControlStateChangedV1 notification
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

			// Argument bytes start at the object id byte position minus three header bytes offset,
			// so the object id is read at index 1.
			if (notification.ArgumentBytes.Count < 7)
			{
				return false;
			}

			if (notification.ArgumentBytes.GetUInt16(1) != (int)ObjectId)
			{
				return false;
			}

			if (notification.ArgumentBytes.Count < 7)
			{
				return false;
			}


			return true;
		}

		/// <summary>
		/// Determines if the given byte array can be deserialized and returned as a UiStreaming2ControlStateChangedV1 notification
		/// </summary>
		/// <param name="bytes">The bytes to check</param>
		/// <returns>True when the bytes are well-formed and can be deserialized; otherwise; False. </returns>
		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			// Requires the full nine-byte layout, stricter than FromBytes, which fills missing
			// trailing fields with 0.
			if (bytes.Count < 9)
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

			if (bytes.GetUInt16(3) != 24)
			{
				return false;
			}

			return true;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder(nameof(UiStreaming2ControlStateChangedV1Notification) + '(');
			builder.Append($"SubcmdId: {SubcmdId}");
			builder.Append($", Length: {Length}");
			builder.Append($", ObjectId: {ObjectId}");
			builder.Append($", TxPresent: {TxPresent}");
			builder.Append($", SilentStreamActive: {SilentStreamActive}");
			builder.Append($", LeaLowBandwidthMode: {LeaLowBandwidthMode}");
			builder.Append($", BroadcastDevice: {BroadcastDevice}");
			builder.Append($", BisSyncSuspended: {BisSyncSuspended}");
			builder.Append($", BroadcastState: {BroadcastState}");
			builder.Append($", StreamType: {StreamType}");
			builder.Append($", DeviceListIndex: {DeviceListIndex}");
			builder.Append(')');
			return builder.ToString();
		}
	}

}
