/*
 * Returns the applets that the audio system reports, as a set of integer ids.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudGetAppletsV1Command : IIsSupportedCommand
    {
        Task<System.Collections.Generic.ISet<int>> GetAppletsAsync();
        IPiccoloCommand<System.Collections.Generic.ISet<int>> CreateCommand();
    }
}
