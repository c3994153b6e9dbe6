namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// Product lines of earlier hearing aids that views still tell apart (the graph display control sizes itself
    /// for them): the core behind-the-ear line and the receiver-in-canal line.
    /// </summary>
    public enum LegacyProductLines
    {
        HIAxCore,
        RIC,
    }
}
