/*
 * Parses and builds a multimodal notification that carries an inhibit value and a force value.
 * FromBytes checks the two leading identifiers, reads a length byte and the two values, and splits
 * off any bytes past the declared length. The constructor then keeps only this notification's
 * bytes for GetBytes. Two CanDeserialize overloads let callers test either a decoded event
 * notification or a raw byte list before constructing, and ToBytes writes the layout that
 * FromBytes reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Signals that the control inhibit or control force parameters for one or more modalities have changed.
    /// </summary>
    internal  class MmControlsChangedV1Notification : IMmControlsChangedV1Notification
    {
        public static EnsEventGroupIds CmdId => EnsEventGroupIds.Multimodal;

        public static byte SubcmdId { get; } = 2;

        private readonly IReadOnlyList<byte> _rawBytes;

        public MmControlsChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // The unparsed tail after this notification is handed back to the caller through
            // remainingBytes.
            var (length, inhibit, force) = FromBytes(rawBytes, out remainingBytes);

            // When a tail exists, only the first remainingBytes.Offset bytes are copied, so
            // GetBytes leaves out what follows this notification. Otherwise the input list itself
            // is kept.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;

            Length = length;
            Inhibit = inhibit;
            Force = force;

            Inhibit.ThrowIfOutOfBounds(nameof(Inhibit), 0, 255);
            Force.ThrowIfOutOfBounds(nameof(Force), 0, 255);
        }

        public byte Length { get; }
        public byte Inhibit { get; }
        public byte Force { get; }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<byte> ToBytes(byte inhibit, byte force)
        {
            var bytesList = new List<byte>();

            // Layout in order: the leading identifier, the event identifier 2 (the SubcmdId
            // value), the declared length 2, then inhibit and force.
            bytesList.AddRange(15.ToBigEndianBytes(1));
            bytesList.Add(2);

            byte length = 2;
            bytesList.Add(length);
            bytesList.AddRange(inhibit.ToBigEndianBytes(1));
            bytesList.AddRange(force.ToBigEndianBytes(1));

            return bytesList;
        }

        public static (byte length, byte inhibit, byte force) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 15)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The length byte counts the bytes after the three header bytes. Inhibit and force
            // fall back to 0 when the list is too short to hold them.
            var length = bytes[2];

            var inhibit = bytes.Count < 4 ? (byte)0 : bytes[3];
            var force = bytes.Count < 5 ? (byte)0 : bytes[4];

            // Bytes past the header plus the declared length become the remainder. Example: for
            // 15, 2, 2, a, b, x, y the length is 2 and 7 > 5, so the remainder is x, y starting at
            // index 5.
            remainingBytes = bytes.Count > length + (byte)3
                ? bytes.SliceArray(length + (byte)3, bytes.Count - (length + (byte)3))
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, inhibit, force);
        }

        /// <summary>
        /// Checks only the group, the event identifier and that at least three argument bytes
        /// exist; the argument values themselves are not examined.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.Multimodal)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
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
        /// Unlike FromBytes, which defaults missing values to 0, this overload accepts a list only
        /// when all five positions are present.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 5)
            {
                return false;
            }

            if (bytes[0] != 15)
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
            var stringBuilder = new StringBuilder(nameof(MmControlsChangedV1Notification));
            stringBuilder.Append("(");
            stringBuilder.Append($"SubcmdId: {SubcmdId}");
            stringBuilder.Append($", Length: {Length}");
            stringBuilder.Append($", Inhibit: {Inhibit}");
            stringBuilder.Append($", Force: {Force}");
            stringBuilder.Append(")");

            return stringBuilder.ToString();
        }
    }
}
