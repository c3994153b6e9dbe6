/*
 * Declares a command taking a flags byte and a 32-bit filespec and returning no data, with the
 * same arguments as the SaveFile command.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalScriptRestoreFileV1Command
    {
        System.Threading.Tasks.Task RestoreFileAsync(
            byte flags,
            uint filespec);
        IPiccoloCommand<INullResponse> CreateCommand(
            byte flags,
            uint filespec);
    }
}
