using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;

/// <summary>
/// Defines a script element that references a file (data file or script operation)
/// by its type extension, such as '.DSP' or '.SCR' for instance.
/// </summary>
public interface IHasFileTypeId
{
    /// <summary>
    /// The file type identifies the kind of file by its extension, such as '.DSP' or '.SCR'.
    /// </summary>
    FileTypeIds FileTypeId { get; }
}
