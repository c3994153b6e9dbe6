/*
 * Refreshes the IMU auto-sleep timeout; it takes no arguments and returns no data.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuRefreshAutoSleepTimeoutV1Command : IIsSupportedCommand
    {
        Task RefreshAutoSleepTimeoutAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
