/*
 * Abstract base that holds the inputs shared by every preservation candidate for one logical
 * parameter entity: the source and optional target definitions, three sets of instrument values, a
 * logger and a migration context. Most context-derived properties read through PreservationContext
 * on every access rather than caching, so they follow whatever context the field currently holds.
 * Derived types supply the selection answers, PrepareSelfAndDescendantsForMigrationToTarget and
 * RegisterSelfAndDescendentsForMigration.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.DataAccess;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    public abstract class LogicalEntityPreservationCandidate<TEntity> : ILogicalEntityPreservationCandidate<TEntity>
        where TEntity : class, ILogicalParameterEntityInstance
    {
        /// <summary>
        /// This field is protected and not readonly, so a derived class can reassign it after
        /// construction. All the forwarding properties below then read from the new context.
        /// </summary>
        protected ILogicalParameterMigrationContext PreservationContext;

        public abstract bool CanPreserveEntireEntity { get; }
        public abstract bool IsSelectedForPreservation { get; }

        protected abstract void PrepareSelfAndDescendantsForMigrationToTarget();
        /// <summary>
        /// The boolean carries whether an ancestor is already being saved or copied directly. How
        /// it is used is left to each derived type.
        /// </summary>
        public abstract void RegisterSelfAndDescendentsForMigration(IParameterMigrationRegistrar migrationRegistrar, bool isAncestorBeingSavedOrCopiedDirectly);

        protected ICategorizedLogger Logger { get; }
        protected DigitalInstrumentValues SourceDeviceValues { get; }
        protected DigitalInstrumentValues TargetDeviceSimulatedFactorySettings { get; }
        protected DigitalInstrumentValues TargetFirmwareDefaults { get; }

        public TEntity SourceDefinition { get; }
        public TEntity TargetDefinition { get; }

        /// <summary>
        /// Defaults to false. Only this class or derived types can set it.
        /// </summary>
        public bool PreferUpdatingFirmwareDefaultsToCopyingEntity { get; protected set; }

        protected ILogicalEntityPreservationSet SourceLogicalEntityPreservationSet { get => this.PreservationContext.SourceLogicalEntityPreservationSet; }
        protected IReadOnlyDictionary<ElementKey, List<(int TargetParameterElementCount, object[] ElementValues)>> TargetElementKeysForSpecificOverrides { get => this.PreservationContext.TargetElementKeysForSpecificOverrides; }
        protected ILogicalParameterDefinitionAndInstantiation SourceLogicalFirmwareMetadata { get => this.PreservationContext.SourceLogicalFirmwareMetadata; }
        protected ILogicalParameterDefinitionAndInstantiation TargetLogicalFirmwareMetadata { get => this.PreservationContext.TargetLogicalFirmwareMetadata; }
        protected ILogicalParameterEntityEquivalenceComparator LogicalEntityEquivalenceComparator { get => this.PreservationContext.LogicalEntityEquivalenceComparator; }
        protected ScriptElements.IParameterScriptElementFactory ScriptElementFactory { get => this.PreservationContext.ScriptElementFactory; }

        /// <summary>
        /// Name, Index and Id always come from the source definition, even when a target definition
        /// is present.
        /// </summary>
        public string Name { get => this.SourceDefinition.Name; }
        public ushort Index { get => this.SourceDefinition.Index; }
        public ushort Id { get => this.SourceDefinition.Id; }

        protected IReadOnlyDictionary<ushort, ILogicalParameterGroup> TargetDefinitionGroups { get => this.PreservationContext.TargetDefinitionGroups; }

        protected LogicalEntityPreservationCandidate(
            TEntity sourceDefinition,
            ILogicalParameterMigrationContext preservationContext,
            DigitalInstrumentValues sourceDeviceValues,
            DigitalInstrumentValues targetDeviceSimulatedFactorySettings,
            DigitalInstrumentValues targetFirmwareDefaults,
            ICategorizedLogger logger,
            TEntity targetDefinition = null)
        {
            // Every argument except targetDefinition passes through ThrowIfNull. The target is
            // optional and may stay null, so derived code must allow for a missing
            // TargetDefinition.
            this.SourceDefinition = sourceDefinition.ThrowIfNull(nameof(sourceDefinition));
            this.PreservationContext = preservationContext.ThrowIfNull(nameof(preservationContext));
            this.SourceDeviceValues = sourceDeviceValues.ThrowIfNull(nameof(sourceDeviceValues));
            this.TargetDeviceSimulatedFactorySettings = targetDeviceSimulatedFactorySettings.ThrowIfNull(nameof(targetDeviceSimulatedFactorySettings));
            this.TargetFirmwareDefaults = targetFirmwareDefaults.ThrowIfNull(nameof(targetFirmwareDefaults));
            this.Logger = logger.ThrowIfNull(nameof(logger));
            this.TargetDefinition = targetDefinition;
        }
    }
}
