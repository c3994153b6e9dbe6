namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// Unknown is zero, so an unset value is neither Custom nor Standard.
    /// </summary>
    public enum ProductType
    {
        Unknown = 0,

        Custom = 1,

        Standard = 2,
    }
}
