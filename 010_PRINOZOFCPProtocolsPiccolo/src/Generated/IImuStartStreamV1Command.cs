/*
 * Starts an IMU stream chosen by stream id; the result is a return-code type shared with the stop
 * command.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuStartStreamV1Command : IIsSupportedCommand
    {
        Task<ImuStartStopStreamReturnCodes> StartStreamAsync(ImuStreamIds streamId);

        IPiccoloCommand<ImuStartStopStreamReturnCodes> CreateCommand(ImuStreamIds streamId);
    }
}
