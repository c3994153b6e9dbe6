/*
 * Returns audio applet capabilities as a set of integers, the same shape the applet and capability
 * queries use.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudGetAudioAppletCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<System.Collections.Generic.ISet<int>> GetAudioAppletCapabilitiesAsync();
        IPiccoloCommand<System.Collections.Generic.ISet<int>> CreateCommand();
    }
}
