/*
 * Holds a context id with optional group, parameter, element index and element count, and compares
 * records by value. Equals, GetHashCode and the == and != operators all use the same five
 * properties, so two records with matching values act as the same key in a dictionary or set.
 */
using System;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class PreservedParameterDataRecord : IEquatable<PreservedParameterDataRecord>
    {
        /// <summary>
        /// Leaves ContextId at zero and the four nullable properties null until their setters are
        /// called.
        /// </summary>
        public PreservedParameterDataRecord()
        {
        }

        public PreservedParameterDataRecord(int contextId, int? groupId, int? parameterId, int? elementIndex, int? elementCount)
        {
            ContextId = contextId;
            GroupId = groupId;
            ParameterId = parameterId;
            ElementIndex = elementIndex;
            ElementCount = elementCount;
        }

        public int ContextId { get; set; }
        public int? GroupId { get; set; }
        public int? ParameterId { get; set; }
        public int? ElementIndex { get; set; }
        public int? ElementCount { get; set; }

        /// <summary>
        /// Any object that is not a PreservedParameterDataRecord, including null, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PreservedParameterDataRecord other)
            {
                return Equals(other);
            }
            return false;
        }

        public bool Equals(PreservedParameterDataRecord other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Nullable comparisons treat two nulls as equal and a null against a value as unequal;
            // for example, a GroupId that is null on both sides matches.
            return ContextId == other.ContextId
                    && GroupId == other.GroupId
                    && ParameterId == other.ParameterId
                    && ElementIndex == other.ElementIndex
                    && ElementCount == other.ElementCount;
        }

        /// <summary>
        /// Combines the same five fields in the same order as Equals, so equal records hash alike,
        /// and a null field hashes as 0. Because the properties are settable, changing one after
        /// the record is stored in a hash-based collection changes its hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -318829876;
            hashCode = hashCode * -1521134295 + ContextId.GetHashCode();
            hashCode = hashCode * -1521134295 + GroupId.GetHashCode();
            hashCode = hashCode * -1521134295 + ParameterId.GetHashCode();
            hashCode = hashCode * -1521134295 + ElementIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + ElementCount.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Two null references are equal and a null left equals only a null right; otherwise the
        /// typed Equals handles a null right.
        /// </summary>
        public static bool operator ==(PreservedParameterDataRecord left, PreservedParameterDataRecord right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(PreservedParameterDataRecord left, PreservedParameterDataRecord right)
        {
            return !(left == right);
        }
    }
}
