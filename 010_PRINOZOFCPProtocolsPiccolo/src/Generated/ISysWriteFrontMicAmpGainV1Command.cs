/*
 * Declares the front microphone amplifier gain write. It takes an InputSourceAmpGains value, like
 * the rear microphone and telecoil gain writes, and returns no result.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteFrontMicAmpGainV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteFrontMicAmpGainAsync(
            InputSourceAmpGains ampGain);

        IPiccoloCommand<INullResponse> CreateCommand(
            InputSourceAmpGains ampGain);
    }
}
