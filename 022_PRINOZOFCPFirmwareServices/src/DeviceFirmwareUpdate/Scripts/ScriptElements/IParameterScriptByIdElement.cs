namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;

/// <summary>
/// Defines a script element that operates in a context with a script ID and, optionally, a group and parameter ID.
/// This is useful, for instance, when saving instances of parameters (default values) to a file.
/// </summary>
public interface IParameterScriptByIdElement : IParameterScriptElement
{
    /// <summary>
    /// Applies for the 'save parameters by ID' opcode.
    /// </summary>
    int ContextOrFileId { get; }

    /// <summary>
    /// Applies for the 'save parameters in list by ID' opcode.
    /// </summary>
    int? GroupId { get; }

    /// <summary>
    /// Applies for the 'save parameters in list by ID' opcode.
    /// </summary>
    int? LogicalParameterId { get; }
}
