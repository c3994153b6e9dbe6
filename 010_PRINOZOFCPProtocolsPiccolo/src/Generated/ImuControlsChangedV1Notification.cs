/*
 * Parses and builds an IMU notification whose payload carries three control flags. The layout is a
 * header of group id 9, sub-command 0x02 and a length byte, followed by two flag bytes. The
 * constructor runs FromBytes, which checks the header, reads the flags by bit mask and returns
 * whatever follows the declared payload as remainingBytes. The constructor then keeps only this
 * notification's bytes for GetBytes. ToBytes writes the same layout in the other direction, and
 * the two CanDeserialize overloads let a caller test either a parsed event notification or a raw
 * buffer before constructing one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("ReSharper", "RedundantUnnamedMemberInTupleCreation", Justification = "Reviewed. Suppression is OK here.")]
    internal class ImuControlsChangedV1Notification : IImuControlsChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// remainingBytes lets a caller go on to parse a further notification packed after this
        /// one.
        /// </summary>
        public ImuControlsChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, inhibitAutoSleep, disableAutoSleep, forceDoubleTapEnable) = FromBytes(rawBytes, out remainingBytes);

            // With nothing left over, the whole input is kept. Otherwise the first
            // remainingBytes.Offset bytes are copied into a new array, which treats that offset as
            // the index where the leftover starts within rawBytes.
            this._rawBytes = remainingBytes.Count <= 0
                ? rawBytes
                : new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset);

            this.InhibitAutoSleep = inhibitAutoSleep;
            this.DisableAutoSleep = disableAutoSleep;
            this.ForceDoubleTapEnable = forceDoubleTapEnable;
        }

        public byte Length { get; }

        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        public bool InhibitAutoSleep { get; }

        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        public bool DisableAutoSleep { get; }

        [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Reviewed.")]
        public bool ForceDoubleTapEnable { get; }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Example: inhibitAutoSleep and disableAutoSleep true with forceDoubleTapEnable false give
        /// flag bytes 0x06 then 0x00, after the header and a length of 2.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool inhibitAutoSleep, bool disableAutoSleep, bool forceDoubleTapEnable)
        {
            var bytes = new List<byte>();

            // Serialize the fixed header.
            bytes.AddRange(Common.Extensions.System.IntExtensions.ToBigEndianBytes(9, 1)); // device event group id
            bytes.Add(ImuControlsChangedV1Notification.SubcmdId);

            const byte length = 2;
            bytes.Add(length);

            // In the first flag byte, bit 0x02 inhibits auto sleep and bit 0x04 disables it; these
            // are the same masks FromBytes tests on byte 3.
            byte data = 0x00;
            if (inhibitAutoSleep) { data |= 0x02; }

            if (disableAutoSleep) { data |= 0x04; }

            bytes.Add(data);

            // The second flag byte starts clear again, and only bit 0x01 is used in it.
            data = 0x00;

            if (forceDoubleTapEnable) { data |= 0x01; }

            bytes.Add(data);

            return bytes;
        }

        /// <summary>
        /// Indexes bytes 0 to 2 without a count check, so the input needs at least three bytes; the
        /// byte-list CanDeserialize asks for five.
        /// </summary>
        public static (byte Length, bool InhibitAutoSleep, bool DisableAutoSleep, bool ForceDoubleTapEnable) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 9)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes[1] != ImuControlsChangedV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var length = bytes[2];
            // A flag whose byte is missing reads as false instead of throwing.
            var inhibitAutoSleep = bytes.Count >= 4 && (bytes[3] & 0x02) != 0;
            var disableAutoSleep = bytes.Count >= 4 && (bytes[3] & 0x04) != 0;
            var forceDoubleTapEnable = bytes.Count >= 5 && (bytes[4] & 0x01) != 0;

            // The payload ends at index length + 3. For length 2 and 7 input bytes, the remainder
            // is the 2 bytes from index 5; with 5 bytes or fewer it is empty.
            remainingBytes = bytes.Count <= length + 3
                ? PiccoloProtocolExtensions.EmptyByteArray
                : bytes.SliceArray(length + 3, bytes.Count - (length + 3));

            return (length, inhibitAutoSleep, disableAutoSleep, forceDoubleTapEnable);
        }

        /// <summary>
        /// Accepts a notification only if its group is IMU, its event id equals SubcmdId and it has
        /// at least three argument bytes.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.IMU)
            {
                return false;
            }

            if (notification.EventId != ImuControlsChangedV1Notification.SubcmdId)
            {
                return false;
            }

            if (notification.ArgumentBytes.Count < 3)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires the full five-byte form and the expected first two bytes; the length byte
        /// itself is not checked.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 5)
            {
                return false;
            }

            if (bytes[0] != 9)
            {
                return false;
            }

            if (bytes[1] != ImuControlsChangedV1Notification.SubcmdId)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder("ImuControlsChangedV1Notification(");
            sb.Append(string.Format("SubcmdId: {0}", ImuControlsChangedV1Notification.SubcmdId));
            sb.Append(string.Format(", {0}: {1}", nameof(Length), Length));
            sb.Append(string.Format(", {0}: {1}", nameof(InhibitAutoSleep), InhibitAutoSleep));
            sb.Append(string.Format(", {0}: {1}", nameof(DisableAutoSleep), DisableAutoSleep));
            sb.Append(string.Format(", {0}: {1}", nameof(ForceDoubleTapEnable), ForceDoubleTapEnable));
            sb.Append(")");
            return sb.ToString();
        }

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.IMU;

        public static byte SubcmdId { get; } = 0x02;
    }
}
