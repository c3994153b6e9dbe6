namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// Vent vectors of custom instruments, one per vent size (values in the order callers list them).
    /// </summary>
    public enum VentVectorCustom
    {
        Occluded,
        SmallVent,
        MediumVent,
        LargeVent
    }
}
