using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;

/// <summary>
/// The facilities through which a <see cref="ILogicalEntityPreservationSet"/> can descibe the contexts, groups, and
/// parameters to be preserved, and register for value preservation or the update of values required by the target image.
/// </summary>
public interface ILogicalParameterMigrationContext
{
    /// <summary>
    /// An implementation of a <see cref="ILogicalEntityPreservationSet"/> that will preserve the parameters
    /// to be migrated.
    /// </summary>
    ILogicalEntityPreservationSet SourceLogicalEntityPreservationSet { get; }

    /// <summary>
    /// A special case case where only <see cref="ILogicalParameter"/> definitions that are identical 
    /// between the source and target modes might be migrated, but where the parameters in the target
    /// mode identified in this collection will be migrated from source image to target
    /// image even if the source and target parameter definitions are not identical. The keys are 
    /// the <see cref="ElementKey"/>s for the source parameter values in the source image, and the 
    /// values are collections of tuples like <c>(uint targetElementIndex, object[] perDatumValuesInParameter}</c>
    /// which indicate where the source value will be copied to in the target,
    /// OR this property can be null if no such migration should occur.
    /// </summary>
    IReadOnlyDictionary<ElementKey, List<(int, object[])>> TargetElementKeysForSpecificOverrides { get; }

    /// <summary>
    /// Offers some backward- and forward-compatible contextual information about the parameter definitions
    /// and values in the source image, including validation, decoding and instantiation, whether the definitions
    /// are backward or forward-compatible versions relative to the definitions supported by the source image, et cetera.
    /// </summary>
    ILogicalParameterDefinitionAndInstantiation SourceLogicalFirmwareMetadata { get; }

    /// <summary>
    /// Offers some backward- and forward-compatible contextual information about the parameter definitions
    /// and values in the target image, including validation, decoding and instantiation, whether the definitions
    /// are backward or forward-compatible versions relative to the definitions supported by the target image, et cetera.
    /// </summary>
    ILogicalParameterDefinitionAndInstantiation TargetLogicalFirmwareMetadata { get; }

    /// <summary>
    /// The instance of the <see cref="ILogicalParameterEntityEquivalenceComparator"/> to employ.
    /// </summary>
    ILogicalParameterEntityEquivalenceComparator LogicalEntityEquivalenceComparator { get; }

    /// <summary>
    /// An instance of a concrete  <see cref="IParameterScriptElementFactory"/> that will create
    /// apprpriate script elements defining the context, group, and parameter assignments specified in the <see cref="SourceLogicalEntityPreservationSet"/>.
    /// </summary>
    IParameterScriptElementFactory ScriptElementFactory { get; }

    /// <summary>
    /// The groups that are supported by the current pin/persona in the target image, or null if there aren't
    /// any supported groups for this context.
    /// </summary>
    IReadOnlyDictionary<ushort, ILogicalParameterGroup>? TargetDefinitionGroups { get; }

    /// <summary>
    /// If set, this override will be used instead of the default factory when creating logical entity preservation candidates.
    /// Providing an alternate, customized instance is a sign that these candidates are going to be specialized relative to other DFU operations,
    /// and the instance provided here will be used rather than the default one that might be provided by the implementation.
    /// </summary>
    ILogicalEntityPreservationCandidateFactory LogicalEntityPreservationCandidateFactoryOverride { get; }
}
