namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Told of a value outside an element's range while it is encoded (Set) or decoded (Read).
    /// </summary>
    public delegate void OutOfRangeCallback(
        IElementDefinition sender,
        OutOfRangeOperation operation,
        object value,
        object minValue,
        object maxValue);

    public enum OutOfRangeOperation
    {
        Set = 0,

        Read,
    }
}
