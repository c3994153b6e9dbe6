/*
 * A logical parameter entity that may be carried across an update, holding its source and target
 * definitions and flags for whole-entity preservation and selection.
 */
using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    public interface ILogicalEntityPreservationCandidate<TEntity> : ILogicalParameterEntityInstance
        where TEntity : class, ILogicalParameterEntityInstance
    {
        TEntity SourceDefinition { get; }
        TEntity TargetDefinition { get; }
        bool CanPreserveEntireEntity { get; }
        bool IsSelectedForPreservation { get; }
        bool PreferUpdatingFirmwareDefaultsToCopyingEntity { get; }
        /// <summary>
        /// Registers this entity and its descendants; the flag tells whether an ancestor is already
        /// being saved or copied directly.
        /// </summary>
        void RegisterSelfAndDescendentsForMigration(IParameterMigrationRegistrar migrationRegistrar, bool isAncestorBeingSavedOrCopiedDirectly);
    }
}
