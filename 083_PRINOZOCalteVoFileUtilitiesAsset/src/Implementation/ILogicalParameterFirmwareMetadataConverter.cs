using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    /// <summary>
    /// Behavior necessary to convert an interface into a useful logical parameter definition
    /// </summary>
    public interface ILogicalParameterFirmwareMetadataConverter
    {
        /// <summary>
        /// Converts an interface file to a logical parameter definition
        /// </summary>
        /// <param name="xmlFilePath">Path to the interface file</param>
        /// <returns>A logical parameter definition</returns>
        LogicalFirmwareMetadata ToLogicalFirmwareDefinition(string xmlFilePath);
    }
}
