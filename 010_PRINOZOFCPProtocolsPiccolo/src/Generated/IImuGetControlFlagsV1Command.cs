/*
 * Reads the IMU control flags into a typed response, either awaited directly or built as a
 * command.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuGetControlFlagsV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<IImuGetControlFlagsV1Response> GetControlFlagsAsync();

        IPiccoloCommand<IImuGetControlFlagsV1Response> CreateCommand();
    }
}
