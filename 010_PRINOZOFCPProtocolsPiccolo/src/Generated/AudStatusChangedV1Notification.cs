/*
 * Decodes and encodes an audio status notification whose single payload byte packs eight flags.
 * The constructor parses raw bytes through FromBytes, copies the results into read-only properties
 * and keeps as raw bytes only the part that belongs to this notification. ToBytes writes the same
 * layout that FromBytes reads: group 0x05, event 0x01, length 1, then the flag byte. The two
 * CanDeserialize overloads are pre-checks, one on an already split event notification and one on
 * raw bytes. Their conditions are looser than what FromBytes needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Notification: AudStatusChangedV1
    /// </summary>
    internal class AudStatusChangedV1Notification : IAudStatusChangedV1Notification
    {
        /// <summary>
        /// The raw-byte methods compare against the literal 0x05 rather than this property; only
        /// the event-notification check goes through a group enum.
        /// </summary>
        public static EnsEventGroupIds CmdId => EnsEventGroupIds.Audio;
        public static byte SubcmdId => 0x01;
        private readonly IReadOnlyList<byte> _rawBytes;
        public AudStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var result = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow the notification, only the first remainingBytes.Offset items are
            // kept, so GetBytes returns this notification without the trailing data. When nothing
            // follows, the input list itself is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray())
                : rawBytes;

            // Length is the declared payload length from the packet, not the count of bytes
            // received.
            Length = result.Length;
            Ready = result.Ready;
            CalibrationInProgress = result.CalibrationInProgress;
            ToneInProgress = result.ToneInProgress;
            IndicatorInProgress = result.IndicatorInProgress;
            TtsActive = result.TtsActive;
            AppletInProgress = result.AppletInProgress;
            RealTimeDataInProgress = result.RealTimeDataInProgress;
            TelecoilActive = result.TelecoilActive;
        }
        public byte Length { get; }
        public bool Ready { get; }
        public bool CalibrationInProgress { get; }
        public bool ToneInProgress { get; }
        public bool IndicatorInProgress { get; }
        public bool TtsActive { get; }
        public bool AppletInProgress { get; }
        public bool RealTimeDataInProgress { get; }
        public bool TelecoilActive { get; }
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        /// <summary>
        /// Each flag sets one bit, from ready at bit 0 to telecoilActive at bit 7. Ready plus
        /// ttsActive gives 1 | 16 = 0x11, so the packet is 0x05 0x01 0x01 0x11.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool calibrationInProgress, bool toneInProgress, bool indicatorInProgress, bool ttsActive, bool appletInProgress, bool realTimeDataInProgress, bool telecoilActive)
        {
            var r = new List<byte>();
            // The group byte is written as one big-endian byte.
            r.AddRange(((int) (5)).ToBigEndianBytes(1));
            r.Add(0x01);
            byte packetLength = 1;
            r.Add(packetLength);
            byte packedBitValue1 = 0;
            if (ready) { packedBitValue1 |= (1 << 0); }
			if (calibrationInProgress) { packedBitValue1 |= (1 << 1); }
			if (toneInProgress) { packedBitValue1 |= (1 << 2); }
			if (indicatorInProgress) { packedBitValue1 |= (1 << 3); }
			if (ttsActive) { packedBitValue1 |= (1 << 4); }
			if (appletInProgress) { packedBitValue1 |= (1 << 5); }
			if (realTimeDataInProgress) { packedBitValue1 |= (1 << 6); }
			if (telecoilActive) { packedBitValue1 |= (1 << 7); }
			r.Add(packedBitValue1);
            return r;
        }
        public static (byte Length, bool Ready, bool CalibrationInProgress, bool ToneInProgress, bool IndicatorInProgress, bool TtsActive, bool AppletInProgress, bool RealTimeDataInProgress, bool TelecoilActive) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first three bytes are indexed without a length check, so the caller must supply
            // at least three.
            if (bytes[0] != 0x05)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var length = bytes[2];
            // Every flag reads one bit of bytes[3]. If that byte is missing, all eight flags
            // decode as false instead of throwing.
            var ready = (bytes.Count < 4 ? false : ((bytes[3] & (1 << 0)) != 0));
			var calibrationInProgress = (bytes.Count < 4 ? false : ((bytes[3] & (1 << 1)) != 0));
			var toneInProgress = (bytes.Count < 4 ? false : ((bytes[3] & (1 << 2)) != 0));
			var indicatorInProgress = (bytes.Count < 4 ? false : ((bytes[3] & (1 << 3)) != 0));
			var ttsActive = (bytes.Count < 4 ? false : ((bytes[3] & (1 << 4)) != 0));
			var appletInProgress = (bytes.Count < 4 ? false : ((bytes[3] & (1 << 5)) != 0));
			var realTimeDataInProgress = (bytes.Count < 4 ? false : ((bytes[3] & (1 << 6)) != 0));
			var telecoilActive = (bytes.Count < 4 ? false : ((bytes[3] & (1 << 7)) != 0));
            // The remainder starts after the three header bytes plus the declared length. Seven
            // bytes with length 1 leave the last three.
            remainingBytes = bytes.Count > (length + 3) ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, ready, calibrationInProgress, toneInProgress, indicatorInProgress, ttsActive, appletInProgress, realTimeDataInProgress, telecoilActive);
        }
        // check if notification packet bytes can be deserialized
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // Accepts only audio-group events with this event id and at least two argument bytes.
            // It never inspects the flag values.
            if (notification.GroupId != PiccoloEventGroupId.Audio)
            {
                return false;
            }
            if (notification.EventId != SubcmdId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 2)
            {
                return false;
            }
            return true;
        }
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Raw bytes need the three header bytes plus the flag byte. The declared length byte
            // itself is not checked against the count.
            if (bytes.Count < 4)
            {
                return false;
            }
            if (bytes[0] != 0x05)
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
            var sb = new StringBuilder(nameof(AudStatusChangedV1Notification) + "(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", Ready: {Ready}");
            sb.Append($", CalibrationInProgress: {CalibrationInProgress}");
            sb.Append($", ToneInProgress: {ToneInProgress}");
            sb.Append($", IndicatorInProgress: {IndicatorInProgress}");
            sb.Append($", TtsActive: {TtsActive}");
            sb.Append($", AppletInProgress: {AppletInProgress}");
            sb.Append($", RealTimeDataInProgress: {RealTimeDataInProgress}");
            sb.Append($", TelecoilActive: {TelecoilActive}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}
