/*
 * Holds one image segment log entry as an immutable value: id, address, length, checksum and
 * target memory space, all set once in the constructor and never validated. Equality and hashing
 * both cover all five fields, so two records built from the same values compare equal and hash
 * alike, which lets them serve as dictionary keys or be deduplicated in sets.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    using System;
    
    using PRINOZO.FCP.Protocols.Piccolo.Generated;

    public class ImageSegmentLogFileRecord : IEquatable<ImageSegmentLogFileRecord>
    {
        public int Id { get; }

        public uint Address { get; }

        public int Length { get; }

        public int IncrementalDfuChecksum { get; }
        
        public MemoryTargetIdsV1 TargetMemorySpace { get; }

        public ImageSegmentLogFileRecord(int id, uint address, int length, int checksum, MemoryTargetIdsV1 targetMemorySpace)
        {
            this.Id = id;
            this.Address = address;
            this.Length = length;
            this.IncrementalDfuChecksum = checksum;
            this.TargetMemorySpace = targetMemorySpace;
        }

        public override bool Equals(object obj)
        {
            // The as cast yields null for null or for any object that is not this record type, and
            // the typed Equals then returns false.
            return this.Equals(obj as ImageSegmentLogFileRecord);
        }

        public bool Equals(ImageSegmentLogFileRecord other)
        {
            return other != null &&
                   this.Id == other.Id &&
                   this.Address == other.Address &&
                   this.Length == other.Length &&
                   this.IncrementalDfuChecksum == other.IncrementalDfuChecksum &&
                   this.TargetMemorySpace == other.TargetMemorySpace;
        }

        public override int GetHashCode()
        {
            // Folds each field into a running value by multiplying and adding; products that
            // exceed the int range wrap around under unchecked arithmetic, the C# default, instead
            // of throwing.
            var hashCode = -1293921399;
            hashCode = hashCode * -1521134295 + this.Id.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Address.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Length.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IncrementalDfuChecksum.GetHashCode();
            hashCode = hashCode * -1521134295 + this.TargetMemorySpace.GetHashCode();
            return hashCode;
        }
    }
}
