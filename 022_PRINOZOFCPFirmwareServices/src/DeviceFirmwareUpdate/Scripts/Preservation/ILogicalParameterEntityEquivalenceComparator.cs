using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;

/// <summary>
/// Can be used as an additional criteria to conditionally register for the preservation
/// of a <see cref="ILogicalParameter"/>. Parameters whose metadata differs
/// isn't an obvious case were there is any need to preserve the parameter - there are already
/// machanisms in place to always preserve parameters that are present in one version but
/// missing in the other, and to also always take only target as-shipped values for parameters
/// that differ in more readily interpretable ways.
/// </summary>
public interface ILogicalParameterEntityEquivalenceComparator
{
    /// <summary>
    /// Produces true if the entity instances from the source image and target image are compatible
    /// (sizes, value ranges, data type, etc. are the same)
    /// </summary>
    bool GetIsContextDefinitionEquivalent(ILogicalParameterContext sourceContext);

    /// <summary>
    /// Produces true if the entity instances from the source image and target image are compatible
    /// (sizes, value ranges, data type, etc. are the same)
    /// </summary>
    bool GetIsGroupDefinitionEquivalent(ILogicalParameterGroup sourceGroup);

    /// <summary>
    /// Produces true if the entity instances from the source image and target image are compatible
    /// (sizes, value ranges, data type, etc. are the same)
    /// </summary>
    bool GetIsParameterDefinitionCompatible(ILogicalParameter sourceParameter);
    
    /// <summary>
    /// Produces true if the entity instances from the source image and target image are exactly identical
    /// </summary>
    bool GetIsParameterDefinitionEquivalent(ILogicalParameter sourceParameter);
}
