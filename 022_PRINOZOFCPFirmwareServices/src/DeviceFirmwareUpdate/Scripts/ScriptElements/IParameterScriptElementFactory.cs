#nullable disable
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;

/// <summary>
/// Script elements can be created in a strongly-managed way through this facility.
/// </summary>
public interface IParameterScriptElementFactory
{
    /// <summary>
    /// Produces the lowest version of the DFU package format that can accommodate
    /// all known generated script features, or null if that can't be determined
    /// based on availalbe data.
    /// </summary>
    public Version MinimumDfuPackageFormatVersion { get; }

    /// <summary>
    /// Captures the DFU scripting capabilities supported by the target device, so that
    /// any requirements can be evaluated and validated in a way that makes sense.
    /// </summary>
    public IReadOnlyCollection<DfuGetScriptCapabilities> SupportedScriptCommandCapabilities { get; }

    /// <summary>
    /// Use this to create an element in the target image that saves a file by ID.
    /// </summary>
    IParameterScriptByIdElement CreateSaveFileByIdScriptElement(int fileId, FileTypeIds fileExtensionId);

    /// <summary>
    /// Use this to create elements in the target image that save all parameters
    /// in a specific context by ID.
    /// </summary>
    IReadOnlyCollection<IParameterScriptElement> CreateSaveContextScriptElements(params int[] contextIds);

    /// <summary>
    /// Use this to create a parameter that saves whole parameters, indexed by all elements.
    /// </summary>
    IReadOnlyCollection<IParameterScriptElement> CreateSaveParametersScriptElement(
        IReadOnlyDictionary<ParameterIdentifier, IReadOnlyList<ElementRange>> parameterRangesToSave,
        bool useSaveParameterListInContextOpcodeIfSupported = true);

    /// <summary>
    /// Use this to create one or more scripts elements that sets values in the
    /// target imageto the specified element key and per element values.
    /// </summary>
    IReadOnlyCollection<IParameterScriptElement> CreateUpdateTargetImageParametersScriptElements(
        IReadOnlyCollection<KeyValuePair<ElementKey, object[]>> elementValues);

    /// <summary>
    /// Use this to craete elements in the target image that save groups of parameters,
    /// indexed by all elements of those parameters.
    /// </summary>
    IReadOnlyCollection<IParameterScriptByIdElement> CreateSaveGroupsByIdScriptElement(int contextId,
        params int[] groupsToSaveById);

    /// <summary>
    /// Estimates the amount the specified target <see cref="ILogicalParameterContext"/>,
    /// as specified, will contribute to the <see cref="IDfuScriptElement"/> parsed from a target image DFU script.
    /// </summary>
    int EstimateContributionToTargetImageScriptSize(ILogicalParameterContext context);

    /// <summary>
    /// Estimates the amount the specified target <see cref="ILogicalParameterGroup"/>,
    /// as specified, will contribute to the <see cref="IDfuScriptElement"/> parsed from a target image DFU script.
    /// </summary>
    int EstimateContributionToTargetImageScriptSize(ILogicalParameterGroup group);

    /// <summary>
    /// Estimates the amount the specified target <see cref="ILogicalParameter"/>,
    /// as specified, will contribute to the <see cref="IDfuScriptElement"/> parsed from a target image DFU script.
    /// </summary>
    int EstimateContributionToTargetImageScriptSize(ILogicalParameter parameter,
        bool willValuesBeUpdated,
        IReadOnlyCollection<ElementRange> elements = null);
}
