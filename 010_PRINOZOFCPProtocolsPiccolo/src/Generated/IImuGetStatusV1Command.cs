/*
 * Reads IMU status into a response with two readiness flags, either awaited or built as a command.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuGetStatusV1Command : IIsSupportedCommand
    {
        Task<IImuGetStatusV1Response> GetStatusAsync();

        IPiccoloCommand<IImuGetStatusV1Response> CreateCommand();
    }
}
