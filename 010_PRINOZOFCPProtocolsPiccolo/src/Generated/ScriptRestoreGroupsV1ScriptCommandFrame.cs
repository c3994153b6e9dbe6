/*
 * Holds one 5-byte frame of the ScriptRestoreGroups v1 payload: a group id followed by a 24-bit
 * group offset. InternalScriptRestoreGroupsV1Command uses the static ToBytes to encode each frame
 * and ArrayFromBytes to split a received frame block into instances. Each instance decodes its
 * fields once in the constructor and keeps the segment it was parsed from. Equality and hashing
 * use only the decoded fields.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class ScriptRestoreGroupsV1ScriptCommandFrame : IScriptRestoreGroupsV1ScriptCommandFrame
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// The segment must hold at least 5 bytes from its start. Fields are decoded before
        /// anything is stored, and the segment itself is kept for GetBytes.
        /// </summary>
        public ScriptRestoreGroupsV1ScriptCommandFrame(ArraySegment<byte> rawBytes)
        {
            (ushort, uint) fields = FromBytes(rawBytes);

            _rawBytes = rawBytes;
            GroupId = fields.Item1;
            GroupOffset = fields.Item2;

            GroupId.ThrowIfOutOfBounds(nameof(GroupId), (ushort)0, (ushort)65535);
            GroupOffset.ThrowIfOutOfBounds(nameof(GroupOffset), 0u, 16777215u);
        }

        public ushort GroupId { get; }

        public uint GroupOffset { get; }

        /// <summary>
        /// Conversion from command fields to raw bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort groupId, uint groupOffset)
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(groupId.ToBigEndianBytes(2));
            bytes.AddRange(groupOffset.ToBigEndianBytes(3));

            // Pads with zero bytes if the two fields encode to fewer than 5 bytes, so every frame
            // fills the fixed 5-byte slot that ArrayFromBytes steps over.
            if (bytes.Count < 5)
            {
                bytes.AddRange(new byte[5 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Conversion from raw bytes to command fields.
        /// </summary>
        public static (ushort groupId, uint groupOffset) FromBytes(ArraySegment<byte> bytes)
        {
            var groupId = bytes.GetUInt16(0, true);
            var groupOffset = bytes.GetUInt24(2, true);

            return (groupId, groupOffset);
        }

        /// <summary>
        /// Conversion from array of raw bytes to array of command fields.
        /// </summary>
        public static IScriptRestoreGroupsV1ScriptCommandFrame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // The array gets one slot per whole 5-byte block. Example: 12 bytes give 2 frames,
            // from positions 0 and 5, and the break below skips the last 2 bytes.
            ScriptRestoreGroupsV1ScriptCommandFrame[] items = new ScriptRestoreGroupsV1ScriptCommandFrame[bytes.Count / 5];

            int index = 0;
            for (int i = 0; i < bytes.Count; i += 5)
            {
                // Slice remained bytes.
                if (bytes.Count - i < 5)
                {
                    break;
                }

                // Each frame gets a view over the caller's array at that block's position, not a
                // copy of the bytes.
                items[index++] = new ScriptRestoreGroupsV1ScriptCommandFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 5));
            }

            return items;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is ScriptRestoreGroupsV1ScriptCommandFrame item))
            {
                return false;
            }

            // Two frames are equal when GroupId and GroupOffset match, even if they came from
            // different byte segments.
            return Equals(GroupId, item.GroupId) &&
                Equals(GroupOffset, item.GroupOffset);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 0;
                hash ^= GroupId.GetHashCode() * 397;
                hash ^= GroupOffset.GetHashCode() * 397;
                return hash;
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("ScriptRestoreGroupsV1ScriptCommandFrame(");
            stringBuilder.Append($"GroupId: {GroupId}");
            stringBuilder.Append($", GroupOffset: {GroupOffset}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the segment the frame was parsed from rather than re-encoding GroupId and
            // GroupOffset.
            return _rawBytes;
        }
    }
}
