namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// A product catalog, by its catalog id in the product data (AID_STORAGE_CATALOG_ID). The ids
    /// come from the data, so the enum names none of them.
    /// </summary>
    public enum Catalog
    {
    }
}
