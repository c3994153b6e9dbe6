using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;

/// <summary>
/// Captures a combination of source and target image parameter definitions and values,
/// for the purpose of executing any availableimage migrations during a firmware update.
/// </summary>
public interface ILogicalParameterPreservationCandidate : ILogicalEntityPreservationCandidateWithAncestor<ILogicalParameter, ILogicalEntityPreservationCandidate<ILogicalParameterGroup>>, ILogicalEntityPreservationCandidate<ILogicalParameter>, ILogicalParameterEntityInstance
{
    
    /// <summary>
    /// The source <see cref="ILogicalParameterContext"/>, or the <see cref="ILogicalParameterContext"/> 
    /// in the source input image where the value(s) will be from
    /// </summary>
    ILogicalParameterContext SourceContext { get; }
    
    /// <summary>
    /// The target <see cref="ILogicalParameterContext"/>, or the <see cref="ILogicalParameterContext"/> 
    /// in the target input image where the value(s) will be copied to.
    /// </summary>
    ILogicalParameterContext TargetContext { get; }

    /// <summary>
    /// Indicates whether the source and target image parameter definitions are identical. This can be helpful further down the
    /// migration pipeline where it is important to determine whether the source firmware values might be compatible with the
    /// target firmware.
    /// </summary>
    bool AreParameterDefinitionsIdentical { get; }
}
