/*
 * A command that returns the NFMI end-to-end command capabilities as a set of integers, or an
 * equivalent IPiccoloCommand through CreateCommand.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetE2eCommandCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetE2eCommandCapabilitiesAsync();
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
