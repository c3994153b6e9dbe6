namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    /// <summary>
    /// (de)serialization for DecryptionModuleDataFile(name?.xml)
    /// </summary>
    public class DecryptionModuleDataFileEntity
    {
        /// <summary>
        /// Gets or sets the input path.
        /// Relative to products.harvester.source folder
        /// </summary>
        public string InputPath { get; set; }

        /// <summary>
        /// Gets or sets the output folder.
        /// Relative to CustomizationFolder path unless overriden by parameters.
        /// ex. Bh8GhcwvXsy64wbdwhWhpg==/6.1.0.779/Am2000
        /// </summary>
        public string OutputFolder { get; set; }
    }
}
