/*
 * Pairs a firmware's logical parameter metadata (Definition) with its element storage
 * (Instantiation).
 */
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.LogicalDefinitions;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    public interface ILogicalParameterDefinitionAndInstantiation
    {
        ILogicalFirmwareMetadata Definition { get; }
        IElementDefinitionStorage Instantiation { get; }
    }
}
