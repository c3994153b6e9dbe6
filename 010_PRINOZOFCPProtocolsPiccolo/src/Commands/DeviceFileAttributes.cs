/*
 * Describes a device file (id, type, locator, length, flags, permissions, version and checksum) as
 * an immutable value. Its hash is computed once in the constructor and reused by both equality and
 * GetHashCode.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public struct DeviceFileAttributes : IEquatable<DeviceFileAttributes>
    {
        /// <summary>
        /// Cached hash; it stays null only for a value made without the constructor, such as
        /// default, and GetHashCode fills it on first use.
        /// </summary>
        private int? _hashCode;
        public readonly int FileId;
        public readonly FileType FileTypeId;
        public readonly int Locator;
        public readonly int LengthOfFileInBytes;
        public readonly byte Flags;
        public readonly byte Permissions;
        public readonly Version Version;
        public readonly int Checksum;
            
        public DeviceFileAttributes(int fileId, FileType fileTypeId, int locator, int lengthOfFileInBytes, byte flags, byte permissions, Version version, int checksum)
        {
            FileId = fileId;
            FileTypeId = fileTypeId;
            Locator = locator;
            LengthOfFileInBytes = lengthOfFileInBytes;
            Flags = flags;
            Permissions = permissions;
            Version = version;
            Checksum = checksum;
            _hashCode = CalculateHashCode(FileId, FileTypeId, Locator, LengthOfFileInBytes, Flags, Permissions, Version, checksum);
        }
        
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return obj is DeviceFileAttributes && Equals((DeviceFileAttributes) obj);
        }
        
        public bool Equals(DeviceFileAttributes other)
        {
            // The cached hashes are compared first as a quick reject, and since they include
            // Checksum, that field takes part only through this hash comparison; the remaining
            // fields are then compared one by one, with Version going through its == operator.
            return _hashCode == other._hashCode &&
                   FileId == other.FileId &&
                   FileTypeId == other.FileTypeId &&
                   Locator == other.Locator &&
                   LengthOfFileInBytes == other.LengthOfFileInBytes &&
                   Flags == other.Flags &&
                   Permissions == other.Permissions &&
                   Version == other.Version;
        }
        
        public override int GetHashCode()
        {
            // Computes from the same fields in the same order as the constructor, so a lazily
            // filled hash matches one set at construction.
            if (!_hashCode.HasValue) { _hashCode = CalculateHashCode(FileId, FileTypeId, Locator, LengthOfFileInBytes, Flags, Permissions, Version, Checksum); }
            return _hashCode.Value;
        }
        
        private static int CalculateHashCode(int fileId, FileType fileTypeId, int locator, int lengthOfFileInBytes, byte flags, byte permissions, Version version, int checksum)
        {
            unchecked
            {
                var hashCode = 1073676287;
                hashCode = (hashCode * 397) ^ fileId.GetHashCode();
                hashCode = (hashCode * 397) ^ fileTypeId.GetHashCode();
                hashCode = (hashCode * 397) ^ locator.GetHashCode();
                hashCode = (hashCode * 397) ^ lengthOfFileInBytes.GetHashCode();
                hashCode = (hashCode * 397) ^ flags.GetHashCode();
                hashCode = (hashCode * 397) ^ permissions.GetHashCode();
                // A null Version contributes 0 instead of throwing.
                hashCode = (hashCode * 397) ^ (version != null ? version.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ checksum.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Both operators defer to the typed Equals, so they follow the same hash-then-field
        /// comparison.
        /// </summary>
        public static bool operator ==(DeviceFileAttributes left, DeviceFileAttributes right) { return left.Equals(right); }
        
        public static bool operator !=(DeviceFileAttributes left, DeviceFileAttributes right) { return !(left == right); }
    }
}
