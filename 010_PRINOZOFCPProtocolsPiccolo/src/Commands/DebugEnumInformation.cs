/*
 * Identifies one enum item of a parameter by four indexes (context, group, parameter and enum
 * item) and gives it value equality, ordering and a hash. All three use the same four fields, so
 * equal values always hash alike.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public struct DebugEnumInformation
    {
        public DebugEnumInformation(int contextIndex, int groupIndex, int parameterIndex, int enumItemIndex)
        {
            ContextIndex = contextIndex;
            GroupIndex = groupIndex;
            ParameterIndex = parameterIndex;
            EnumItemIndex = enumItemIndex;
        }

        public int ContextIndex { get; }
        public int GroupIndex { get; }
        public int ParameterIndex { get; }
        public int EnumItemIndex { get; }

        public bool Equals(DebugEnumInformation other)
        {
            return CompareTo(other) == 0;
        }
        /// <summary>
        /// Orders by context index first, then group, parameter and enum item, returning at the
        /// first field that differs; for example (1,5,0,0) against (1,2,9,9) stops at group and
        /// gives a positive result.
        /// </summary>
        public int CompareTo(DebugEnumInformation other)
        {
            var retVal = ContextIndex.CompareTo(other.ContextIndex);
            if (retVal != 0) { return retVal; }
            retVal = GroupIndex.CompareTo(other.GroupIndex);
            if (retVal != 0) { return retVal; }
            retVal = ParameterIndex.CompareTo(other.ParameterIndex);
            if (retVal != 0) { return retVal; }
            return EnumItemIndex.CompareTo(other.EnumItemIndex);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DebugEnumInformation)) { return false; }
            return Equals((DebugEnumInformation) obj);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from a fixed seed and folds in each field by multiplying by 397 and
                // XOR-ing; unchecked lets the products wrap instead of throwing on overflow.
                var hashCode = 1073676287;
                hashCode = (hashCode * 397) ^ ContextIndex.GetHashCode();
                hashCode = (hashCode * 397) ^ GroupIndex.GetHashCode();
                hashCode = (hashCode * 397) ^ ParameterIndex.GetHashCode();
                hashCode = (hashCode * 397) ^ EnumItemIndex.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(DebugEnumInformation left, DebugEnumInformation right) { return left.Equals(right); }
        public static bool operator !=(DebugEnumInformation left, DebugEnumInformation right) { return !(left == right); }
    }
}
