/*
 * Declares the rear microphone decimation filter gain write. It takes a double, like its front
 * microphone and telecoil counterparts, and returns no result.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteRearMicDecimationFilterGainV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteRearMicDecimationFilterGainAsync(
            double filterGain);

        IPiccoloCommand<INullResponse> CreateCommand(
            double filterGain);
    }
}
