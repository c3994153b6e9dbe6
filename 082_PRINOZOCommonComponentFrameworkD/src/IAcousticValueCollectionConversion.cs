namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Implemented by the elements of a collection of value pairs: converts the whole collection
    /// passed in (not the element itself) to a list of plain or read-only values.
    /// </summary>
    public interface IAcousticValueCollectionConversion
    {
        object ToDigitalCollection(object input);

        object ToAcousticCollection(object input);

        object ToAnchoredCollection(object input);

        object ToReadOnlyModeledCollection(object input);
    }
}
