/*
 * Declares fetching the V1 exception report as the base response, whose To methods give the typed
 * views.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV1Command : IIsSupportedCommand
    {
        Task<IDevGetExceptionV1BaseResponse> GetExceptionAsync();

        IPiccoloCommand<IDevGetExceptionV1BaseResponse> CreateCommand();
    }
}
