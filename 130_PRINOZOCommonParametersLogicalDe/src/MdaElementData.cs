namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    using PRINOZO.Common.Parameters.MemoryModel.Entity;
    using System;

    /// <summary>
    /// The element data for a logical parameter, as encoded in some Media Driver Autogeneration definitions.
    /// </summary>
    internal class MdaElementData
    {
        public MdaElementData(
            string parameterName,
            ParameterType parameterType,
            int parameterIndex,
            int elementIndex,
            int bitCount,
            int elementCount = 0,
            int? minValue = null,
            int? maxValue = null,
            bool hasImpliedNegative = false)
        {
            this.ParameterIndex = parameterIndex;
            this.ParameterName = parameterName;
            this.ElementIndex = elementIndex;
            this.ParameterType = parameterType;
            this.BitCount = bitCount;
            // A missing minimum becomes 0, so a signed or implied-negative element needs an
            // explicit minValue.
            this.MinValue = minValue ?? 0;
            // When no maximum is given, it defaults to the largest unsigned value of the width.
            // For bitCount 4 that is 2^4 - 1 = 15, and the default minimum is 0.
            this.MaxValue = maxValue ?? ((int)Math.Pow(2, bitCount)) - 1;
            this.ElementCount = elementCount;
            this.HasImpliedNegative = hasImpliedNegative;
        }

        public readonly int ParameterIndex;
        public readonly string ParameterName;
        public readonly int ElementIndex;
        public readonly int BitCount;
        public readonly ParameterType ParameterType;
        public readonly int MinValue;
        public readonly int MaxValue;
        public readonly int ElementCount;

        /// <summary>
        /// Indicates whether there is implied negative in this integer
        /// </summary>
        /// <value><c>true</c> if is using implied negative value; otherwise, <c>false</c>.</value>
        public readonly bool HasImpliedNegative;
    }
}
