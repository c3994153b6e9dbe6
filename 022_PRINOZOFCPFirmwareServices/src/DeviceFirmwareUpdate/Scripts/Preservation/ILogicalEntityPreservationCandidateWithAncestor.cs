/*
 * Extends a preservation candidate with an Ancestor of its own type; both type arguments must be
 * logical parameter entity instances.
 */
using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    public interface ILogicalEntityPreservationCandidateWithAncestor<TEntity, TAncestor> : ILogicalEntityPreservationCandidate<TEntity>,  ILogicalParameterEntityInstance
        where TEntity : class, ILogicalParameterEntityInstance
        where TAncestor : class, ILogicalParameterEntityInstance
    {
        TAncestor Ancestor { get; }
    }
}
