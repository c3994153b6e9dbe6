namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>Represents an immutable structure for decoding an element.</summary>
    /// <param name="DecodedValue">Specifies the value that was decoded.</param>
    /// <param name="NumberOfBitsUsedInDecoding">Specifies the number of bits that were expected for the value.</param>
    public readonly record struct DecodedElementInfo(object DecodedValue, int NumberOfBitsUsedInDecoding)
    {
    }
}
