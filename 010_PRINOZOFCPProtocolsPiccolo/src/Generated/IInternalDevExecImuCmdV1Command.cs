/*
 * The internal Imu exec command takes no arguments and returns no data, either awaited or built as
 * a command.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalDevExecImuCmdV1Command : IIsSupportedCommand
    {
        Task ExecImuCmdAsync();

        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
