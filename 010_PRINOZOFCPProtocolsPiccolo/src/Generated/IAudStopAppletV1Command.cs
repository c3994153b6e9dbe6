/*
 * Declares a parameterless call to stop the audio applet, plus a factory for the matching
 * INullResponse command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStopAppletV1Command : IIsSupportedCommand
    {
        Task StopAppletAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
