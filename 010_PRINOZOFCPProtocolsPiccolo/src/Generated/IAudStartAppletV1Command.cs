/*
 * Starts an audio applet chosen from AudioApplets, passing one byte argument. Completion is the
 * only result.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStartAppletV1Command : IIsSupportedCommand
    {
        Task StartAppletAsync(AudioApplets id, byte arg);
        IPiccoloCommand<INullResponse> CreateCommand(AudioApplets id, byte arg);
    }
}
