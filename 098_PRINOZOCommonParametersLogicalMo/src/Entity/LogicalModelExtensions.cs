/*
 * Derives sizes and a parameter type from the logical model. Parameter bits are summed per group,
 * and each group's total is converted to bytes on its own. Context bytes then add up these group
 * results. The parameter type is chosen from the parameter properties by a fixed order of checks.
 */
using System.Linq;
using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    public static class LogicalParameterExtensions
    {
        public static int GetBitCount(this ILogicalParameter logicalParameter)
        {
            return logicalParameter.Properties.SizeInBits * logicalParameter.ElementCount;
        }
    }

    public static class LogicalParameterContextExtensions
    {
        /// <summary>
        /// Each group is converted to bytes separately, so the context total is a sum of per-group
        /// byte counts, not one conversion of all the context's bits.
        /// </summary>
        public static int GetByteCount(this ILogicalParameterContext logicalParameterContext)
        {
            return logicalParameterContext.Groups.Values.Sum(x => x.GetByteCount());
        }
    }

    public static class LogicalParameterGroupExtensions
    {
        public static int GetByteCount(this ILogicalParameterGroup logicalParameterGroup)
        {
            var totalBitCount = logicalParameterGroup.Parameters.Values.Sum(x => x.GetBitCount());
            return MemoryModel.AddressRange.GetByteCount(totalBitCount);
        }
    }

    public static class ParameterPropertiesExtensions
    {
        public static MemoryModel.Entity.ParameterType GetParameterType(this IParameterProperties parameterProperties)
        {
            // The checks run in order and the first match wins: a missing IntegerBitCount with Max
            // exactly 255 means Utf8, even if other counts are set.
            if (parameterProperties.IntegerBitCount == null &&
                parameterProperties.Max == 255d)
            {
                return MemoryModel.Entity.ParameterType.Utf8;
            }

            if (parameterProperties.FractionalBitCount != null)
            {
                return MemoryModel.Entity.ParameterType.FixedPoint;
            }

            // Any nonzero sign bit count gives Integer whatever the width, for example 1 sign bit
            // with 40 integer bits.
            if ((parameterProperties.SignBitCount != null) && (parameterProperties.SignBitCount != 0))
            {
                return MemoryModel.Entity.ParameterType.Integer;
            }

            if (parameterProperties.IntegerBitCount == 1)
            {
                return MemoryModel.Entity.ParameterType.Bool;
            }

            if (parameterProperties.IntegerBitCount == 8)
            {
                return MemoryModel.Entity.ParameterType.Byte;
            }

            // Comparisons with a null IntegerBitCount are false, so a null count whose Max is not
            // 255 skips to the enumeration check; widths from 0 to 31, except 1 and 8, give
            // Integer.
            if (parameterProperties.IntegerBitCount < 32)
            {
                return MemoryModel.Entity.ParameterType.Integer;
            }

            if (parameterProperties.IntegerBitCount == 32)
            {
                return MemoryModel.Entity.ParameterType.UnsignedInt;
            }

            // Widths from 33 to 64 give UnsignedLong, so the enumeration check is reached only for
            // a null count or a width above 64.
            if (parameterProperties.IntegerBitCount <= 64)
            {
                return MemoryModel.Entity.ParameterType.UnsignedLong;
            }

            if (parameterProperties.GetEnumerationValues() != null)
            {
                return MemoryModel.Entity.ParameterType.Enumeration;
            }

            throw new System.NotSupportedException();
        }
    }
}
