#nullable disable
using System.Collections.Generic;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;

/// <summary>
/// This representation of a factory allows a self-contained object to be created to conduct sort of preservation registry,
/// in which registrations of aspects of preservation are maintained for the duration of a DFU operation, so that they can
/// subsequently be processed and associated with appropriate target image parameters. In other words, the implementation
/// of this will maintain a state that is sensitive to the context, group, and parameters registered.
/// </summary>
public interface IParameterMigrationRegistrar
{
    /// <summary>
    /// Used register a context (family) for preservation.
    /// </summary>
    void RegisterForPreservation(ILogicalEntityPreservationCandidate<ILogicalParameterContext> context);

    /// <summary>
    /// Used register a group for preservation.
    /// </summary>
    void RegisterForPreservation(ILogicalParameterGroupPreservationCandidate group);

    /// <summary>
    /// Registers a parameter for preservation. A null range collection is the default, and the
    /// range overload on the preservation set returns specific ranges when only part of a parameter
    /// is kept.
    /// </summary>
    void RegisterForPreservation(ILogicalParameterPreservationCandidate parameter,
        IReadOnlyCollection<ElementRange> sourceRangesToPreserve = null);

    /// <summary>
    /// Records values that the target image must receive at the given initial element key, whatever
    /// is preserved from the source. The key is passed by readonly reference.
    /// </summary>
    void RegisterForTargetValueUpdate(in ElementKey targetValueInitialElementKey, IReadOnlyCollection<object> perElementValues);

    /// <summary>
    /// Turns everything registered so far into script elements, grouped by DFU script opcode, using
    /// the supplied factory.
    /// </summary>
    IDictionary<DfuGetScriptOpcodes, IList<IParameterScriptElement>> GenerateScriptElements(IParameterScriptElementFactory factory);

    /// <summary>
    /// The registrar keeps state for a whole DFU operation. Clear it before reusing the same
    /// instance for another operation so that registrations do not carry over.
    /// </summary>
    void ClearMigrationRegistrar();
}
