namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    /// <summary>
    /// Enumeration cataloguing the type of firmware release to convert
    /// </summary>
    public enum SupportedSourceFormat
    {
        /// <summary>
        /// EMM, i.e. Lemans, calvin, etc
        /// </summary>
        Emm,

        /// <summary>
        /// FWDEF, i.e. Legacy
        /// </summary>
        Fwdef,

        /// <summary>
        /// XML, thigns that have a definitive, well known manifest
        /// </summary>
        Xml,

        /// <summary>
        /// T3 (and beyond), shaw and those that follow the implicit barrier model
        /// </summary>
        Shaw
    }
}
