namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// Vent vectors of stock CIC instruments, one per earbud (values in the order callers list them).
    /// </summary>
    public enum VentVectorStockCic
    {
        Open,
        Occluded,
        Power
    }
}
