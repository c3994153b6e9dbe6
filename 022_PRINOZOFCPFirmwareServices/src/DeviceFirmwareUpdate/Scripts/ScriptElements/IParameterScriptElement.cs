using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;

/// <summary>
/// A single element of a DFU script. Length is the number of data bytes that
/// WriteScriptElementDataBytesToArray writes.
/// </summary>
public interface IParameterScriptElement : IHasEstimatedTargetScriptSize
{
    /// <summary>
    /// The opcode decides how the device interprets the data bytes that follow.
    /// </summary>
    DfuGetScriptOpcodes Opcode { get; }
    int Length { get; }

    /// <summary>
    /// Will write the data bytes of this script element into the provided array, starting at
    /// the specified position in that target array. Null is prohibited in this method -
    /// the task of allocating arrays is dealt with elsewhere.
    /// </summary>
    void WriteScriptElementDataBytesToArray(byte[] targetArray, int targetIndex);
}
