using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    /// <summary>
    /// Preservation candidate for one parameter group, with the candidate of the context that holds it.
    /// </summary>
    public interface ILogicalParameterGroupPreservationCandidate : ILogicalEntityPreservationCandidateWithAncestor<ILogicalParameterGroup, ILogicalEntityPreservationCandidate<ILogicalParameterContext>>
    {
    }
}
