using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    /// <summary>
    /// Interface defining behavior necessary to  convert a firmware release of a particular format
    /// into a model the Firmware Compiler can easily consume
    /// </summary>
    public interface IFirmwareDefinitionConverter
    {
        /// <summary>
        /// Gets if the converter is able to run on the specified format
        /// </summary>
        /// <param name="format">The source format of the release</param>
        /// <returns>If the converter can run agains the format in question</returns>
        bool IsCompatibleWithFormat(SupportedSourceFormat format);

        /// <summary>
        /// Converts and returns a firmware metadata object from a firmware release source
        /// </summary>
        /// <param name="source">The firmware release source to convert</param>
        /// <returns>Firmware metadata representing the input firmware release</returns>
        FirmwareMetadata CreateFirmwareMetadata(IFirmwareConversionSource source);
    }
}
