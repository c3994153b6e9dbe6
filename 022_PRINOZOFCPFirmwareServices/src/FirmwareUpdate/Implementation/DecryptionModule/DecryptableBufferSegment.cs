/*
 * A buffer segment that also records how many of its image bytes were decrypted, and whose
 * equality and hash code take that count into account on top of the base segment comparison.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule
{
    [PublicAPI]
    public class DecryptableBufferSegment : BufferSegment
    {
        /// <summary>
        /// The number of image bytes decrypted by the SDA.
        /// </summary>
        public readonly int DecryptedByteCount;

        public DecryptableBufferSegment(int byteIndex, byte[] data, int decryptedByteCount) : base(byteIndex, data)
        {
            DecryptedByteCount = decryptedByteCount;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DecryptableBufferSegment);
        }

        public override bool Equals(IBufferSegment other)
        {
            return Equals(other as DecryptableBufferSegment);
        }

        protected bool Equals(DecryptableBufferSegment other)
        {
            // Both public Equals overrides cast their argument and end up here. A null, a plain
            // BufferSegment or any other type therefore compares unequal, and two segments match
            // only when their counts agree and the base comparison agrees.
            return other != null && this.DecryptedByteCount == other.DecryptedByteCount && base.Equals(other);
        }

        public override int GetHashCode()
        {
            // Mixes the count into the base hash. For example, a base hash of 1 and a count of 5
            // give 397 ^ 5 = 392.
            return (base.GetHashCode() * 397) ^ this.DecryptedByteCount;
        }

        public static bool operator ==(DecryptableBufferSegment left, DecryptableBufferSegment right)
        {
            // The static object.Equals returns true when both sides are null or are the same
            // reference, and otherwise calls the virtual Equals(object) above.
            return Equals(left, right);
        }

        public static bool operator !=(DecryptableBufferSegment left, DecryptableBufferSegment right)
        {
            return !Equals(left, right);
        }
    }
}
