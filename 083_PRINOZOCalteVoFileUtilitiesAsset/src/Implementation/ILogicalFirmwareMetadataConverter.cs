using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    /// <summary>
    /// Interface that defines behavior to convert a supported format to a logical firmware definition
    /// </summary>
    public interface ILogicalFirmwareMetadataConverter
    {
        /// <summary>
        /// Gets if a converter is compatible with the source format specified
        /// </summary>
        /// <param name="format">Source format of a firmware release artifact</param>
        /// <returns>If a converter can work with a firmware release of that format</returns>
        bool IsCompatibleWithFormat(SupportedSourceFormat format);

        /// <summary>
        /// Converts to a logical firmware definition from the specified firmware release artifact source
        /// </summary>
        /// <param name="source">Firmware release artifact source to convert</param>
        /// <returns>A logical firmware definition</returns>
        ILogicalFirmwareMetadata CreateLogicalFirmwareMetadata(IFirmwareConversionSource source);
    }
}
