/*
 * Holds the debug description of one parameter: its context, group and parameter indexes; its
 * number format as sign, integer and fractional bits; its element count and element value limits;
 * and its direction flags, domain and whether it can be cached.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public class ParameterDebugInformation
    {
        /// <summary>
        /// Arguments map one-to-one onto the properties and are stored without checks, so values
        /// such as a minimum above the maximum pass through unchanged.
        /// </summary>
        public ParameterDebugInformation(int contextIndex, int groupIndex, int parameterIndex, bool signBits, int numOfIntegerBits, int fractionalBits, int elementCount, int minElementValue, int maxElementValue, ParameterDirectionFlags directionFlags, ParameterDomain domain, bool isCacheable)
        {
            ContextIndex = contextIndex;
            GroupIndex = groupIndex;
            ParameterIndex = parameterIndex;
            SignBits = signBits;
            NumOfIntegerBits = numOfIntegerBits;
            FractionalBits = fractionalBits;
            ElementCount = elementCount;
            MinElementValue = minElementValue;
            MaxElementValue = maxElementValue;
            DirectionFlags = directionFlags;
            Domain = domain;
            IsCacheable = isCacheable;
        }

        public int ContextIndex { get; }
        public int GroupIndex { get; }
        public int ParameterIndex { get; }
        public bool SignBits { get; }
        public int NumOfIntegerBits { get; }
        public int FractionalBits { get; }
        public int ElementCount { get; }
        public int MinElementValue { get; }
        public int MaxElementValue { get; }
        public ParameterDirectionFlags DirectionFlags { get; }
        public ParameterDomain Domain { get; }
        public bool IsCacheable { get; }
    }
}
