/*
 * Declares a write of one completed byte. The parameter is a byte rather than a bool, so any value
 * from 0 to 255 fits the signature, and no result comes back.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteCalibrateMicrophoneSensitivityCompletedV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteCalibrateMicrophoneSensitivityCompletedAsync(
            byte completed);

        IPiccoloCommand<INullResponse> CreateCommand(
            byte completed);
    }
}
