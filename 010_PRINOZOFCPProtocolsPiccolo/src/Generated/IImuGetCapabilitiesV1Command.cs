/*
 * Reads IMU capabilities as a set of ints, either awaited directly or built as a command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuGetCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetCapabilitiesAsync();

        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
