/*
 * Contract for an immediate-response command that asynchronously fetches programmer information as
 * a GetProgrammerInfoResponse.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.System
{
    public interface IGetProgrammerInfoCommand : IBluegigaRequestWithImmediateResponse
    {
        public Task<GetProgrammerInfoResponse> GetProgrammerInfoAsync();
    }
}
