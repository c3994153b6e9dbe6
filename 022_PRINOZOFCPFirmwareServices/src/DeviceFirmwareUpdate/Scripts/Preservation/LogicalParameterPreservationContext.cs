using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    /// <summary>
    /// This class is an implementation of ILogicalParameterMigrationContext designed for the specific case of preserving logical parameter combinations as part of the process of updating a firmware on a device.
    /// </summary>
    public class LogicalParameterPreservationContext : ILogicalParameterMigrationContext
    {
        /// <summary>
        /// This is the metadata related to the logical parameter instantiations to be preserved.
        /// </summary>
        public ILogicalParameterDefinitionAndInstantiation SourceLogicalFirmwareMetadata { get; }

        /// <summary>
        /// This is the metadata related to the logical parameter instantiations to be migrated.
        /// </summary>
        public ILogicalParameterDefinitionAndInstantiation TargetLogicalFirmwareMetadata { get; }

        /// <summary>
        /// This is the logical entity equivalence comparator that should be used to determine whether an entity in the Target has a migration candidate identified in the source.
        /// </summary>
        public ILogicalParameterEntityEquivalenceComparator LogicalEntityEquivalenceComparator { get; }

        /// <summary>
        /// This is the script element factory that should be used for this preservation algorithm.
        /// </summary>
        public IParameterScriptElementFactory ScriptElementFactory { get; }

        /// <summary>
        /// This is the set of target logical groups by group ID. (There may be fewer items in this dictionary than relevant groups in the logical context, if group ID collisions exist.)
        /// </summary>
        public IReadOnlyDictionary<ushort, ILogicalParameterGroup> TargetDefinitionGroups { get; }

        /// <summary>
        /// This is the list of parameters to preserve, and what firmware they all exist on.
        /// </summary>
        public ILogicalEntityPreservationSet SourceLogicalEntityPreservationSet { get; }

        /// <summary>
        /// This is a list of specific element keys (as well as their expected counts) on the Target firmware that must be overwritten with a source migration candidate.
        /// </summary>
        public IReadOnlyDictionary<ElementKey, List<(int, object[])>> TargetElementKeysForSpecificOverrides { get; }

        /// <summary>
        /// This is a factory to override the processing of selecting candidates within the potential migration candidate list of a logical entity.
        /// </summary>
        public ILogicalEntityPreservationCandidateFactory LogicalEntityPreservationCandidateFactoryOverride { get;  }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sourceLogicalFirmwareMetadata">This is the metadata related to the parameter instantiations.</param>
        /// <param name="targetLogicalFirmwareMetadata">This is the metadata related to the parameter instantiations to be updated.</param>
        /// <param name="logicalEntityEquivalenceComparator">This is the comparator that should be used to select candidates with which to preserve logical entities.</param>
        /// <param name="scriptElementFactory">This is the script element factory that should be used for this preservation algorithm.</param>
        /// <param name="sourceParametersToPreserve">These are the source parameters to preserve.</param>
        /// <param name="targetElementKeysAndCountsForSpecificOverrides">These are the target element keys (and their expected counts) that should be taken directly from source, if possible. Determining if at all possible will usually depend upon how sources map to targets (in addition to targets with no counterparts in source) and the relative sizes of tables.</param>
        /// <param name="logicalEntityPreservationCandidateFactoryOverride">This is an optional factory that overrides the selection of candidates within the potential migration candidate list of a logical entity.</param>
        public LogicalParameterPreservationContext(
            ILogicalParameterDefinitionAndInstantiation sourceLogicalFirmwareMetadata,
            ILogicalParameterDefinitionAndInstantiation targetLogicalFirmwareMetadata,
            ILogicalParameterEntityEquivalenceComparator logicalEntityEquivalenceComparator,
            IParameterScriptElementFactory scriptElementFactory,
            ILogicalEntityPreservationSet sourceParametersToPreserve,
            IReadOnlyDictionary<ElementKey, List<(int Count, object[] AncestorIndices)>> targetElementKeysAndCountsForSpecificOverrides = null,
            ILogicalEntityPreservationCandidateFactory logicalEntityPreservationCandidateFactoryOverride = null)
        {
            // Definition members at this point.
            TargetElementKeysForSpecificOverrides = targetElementKeysAndCountsForSpecificOverrides;
            // The required members are null-checked in turn, so construction throws on the first
            // missing one and no partially built context is returned.
            SourceLogicalEntityPreservationSet = sourceParametersToPreserve.ThrowIfNull(nameof(sourceParametersToPreserve));
            SourceLogicalFirmwareMetadata = sourceLogicalFirmwareMetadata.ThrowIfNull(nameof(sourceLogicalFirmwareMetadata));
            // Must be checked before the group map is built below, which dereferences
            // TargetLogicalFirmwareMetadata.Definition; a null target therefore fails here with
            // its own argument name.
            TargetLogicalFirmwareMetadata = targetLogicalFirmwareMetadata.ThrowIfNull(nameof(targetLogicalFirmwareMetadata));
            LogicalEntityEquivalenceComparator = logicalEntityEquivalenceComparator.ThrowIfNull(nameof(logicalEntityEquivalenceComparator));
            // The override dictionary set above and the candidate factory override set below may
            // stay null, and consumers must allow for that.
            ScriptElementFactory = scriptElementFactory.ThrowIfNull(nameof(scriptElementFactory));
            // Optimize access to groups by ID (there may be fewer, if group IDs are not unique).
            Dictionary<ushort, ILogicalParameterGroup> definitionGroups = new Dictionary<ushort, ILogicalParameterGroup>(TargetLogicalFirmwareMetadata.Definition.Contexts.Sum(ctx => ctx.Groups.Count));
            // Each context's Groups is enumerated as key/value pairs keyed by group ID, so the
            // inner loop reads the ID from Key and the group from Value.
            foreach (var groupIdAndGroup in TargetLogicalFirmwareMetadata.Definition.Contexts.Select(ctx => ctx.Groups))
            {
                foreach (var tuple in groupIdAndGroup)
                {
                    // Indexer assignment, not Add, so a group ID repeated across or within
                    // contexts overwrites the earlier entry instead of throwing; the last group
                    // seen for an ID wins. Two contexts each holding group 5 leave one entry for
                    // 5.
                    definitionGroups[tuple.Key] = tuple.Value;
                }
            }
            // The map is built once here and never changed afterwards, so later lookups by group
            // ID avoid rescanning every context; it is exposed read-only.
            TargetDefinitionGroups = definitionGroups;

            // Optional members.
            LogicalEntityPreservationCandidateFactoryOverride = logicalEntityPreservationCandidateFactoryOverride;
        }
    }
}
