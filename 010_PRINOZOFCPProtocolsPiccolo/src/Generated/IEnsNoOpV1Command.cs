/*
 * A no-op command typed as INullResponse, so the awaited call returns a plain Task.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsNoOpV1Command : IIsSupportedCommand
    {
        Task NoOpAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
