namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// Kind of product image asked of the product resources; the value is the picture type id of
    /// the product data. Generic is the image every configuration falls back to.
    /// </summary>
    public enum PictureType
    {
        Unknown = 0,
        Standard = 1,
        UserControl = 2,
        Generic = 3,
        ProductPicture = Standard,
        UserControlPicture = UserControl,
    }
}
