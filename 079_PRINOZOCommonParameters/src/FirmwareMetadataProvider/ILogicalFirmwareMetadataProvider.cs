using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    /// <summary>
    /// Supplies the logical parameter model (contexts, groups, parameters) of a logical parameter
    /// interface version.
    /// </summary>
    public interface ILogicalFirmwareMetadataProvider
    {
        ILogicalFirmwareMetadata GetFirmwareMetadata(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion);
    }
}
