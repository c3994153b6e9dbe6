/*
 * Stops the IMU stream chosen by stream id, returning the same return-code type as the start
 * command.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuStopStreamV1Command : IIsSupportedCommand
    {
        Task<ImuStartStopStreamReturnCodes> StopStreamAsync(ImuStreamIds streamId);

        IPiccoloCommand<ImuStartStopStreamReturnCodes> CreateCommand(ImuStreamIds streamId);
    }
}
