/*
 * Holds a major/minor contract version, with value equality against its own type and ordering
 * against System.Version built from the pair.
 */
using System;
using System.ComponentModel;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FirmwareUpdateExportCodeContractVersion : IEquatable<FirmwareUpdateExportCodeContractVersion>, IComparable<Version>
    {
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }

        /// <summary>
        /// Version(2, 1) has no build part and sorts before Version(2, 1, 0), so contract 2.1
        /// compared with 2.1.0 gives a negative result, not zero. A negative major or minor makes
        /// the Version constructor throw.
        /// </summary>
        public int CompareTo(Version other)
        {
            return new Version(MajorVersion, MinorVersion).CompareTo(other);
        }

        public override bool Equals(object obj)
        {
            var other = obj as FirmwareUpdateExportCodeContractVersion;
            // The object cast forces a plain reference null test instead of the overloaded ==
            // operator.
            return (object)other != null && Equals(other);
        }

        public bool Equals(FirmwareUpdateExportCodeContractVersion other)
        {
            return !ReferenceEquals(other, null) && MajorVersion == other.MajorVersion && MinorVersion == other.MinorVersion;
        }

        /// <summary>
        /// Both properties are settable, so an instance used as a hash key must stay unchanged
        /// while stored; unchecked lets the multiply wrap on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 1238167344;
                hashCode = hashCode * -1521134295 + MajorVersion.GetHashCode();
                hashCode = hashCode * -1521134295 + MinorVersion.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(FirmwareUpdateExportCodeContractVersion left,
            FirmwareUpdateExportCodeContractVersion right)
        {
            // Two nulls are equal; otherwise a non-null left passes right to Equals, which rejects
            // null.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(FirmwareUpdateExportCodeContractVersion left,
            FirmwareUpdateExportCodeContractVersion right)
        {
            return !(left == right);
        }
    }
}
