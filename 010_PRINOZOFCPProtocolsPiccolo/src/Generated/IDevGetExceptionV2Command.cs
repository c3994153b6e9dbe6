/*
 * Declares fetching the V2 exception report as the base response, whose To methods give the typed
 * views.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV2Command : IIsSupportedCommand
    {
        Task<IDevGetExceptionV2BaseResponse> GetExceptionAsync();

        IPiccoloCommand<IDevGetExceptionV2BaseResponse> CreateCommand();
    }
}
