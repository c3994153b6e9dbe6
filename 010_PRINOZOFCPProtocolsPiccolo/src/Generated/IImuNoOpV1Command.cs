/*
 * An IMU no-op command that returns no data, typed as INullResponse.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuNoOpV1Command : IIsSupportedCommand
    {
        Task NoOpAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
