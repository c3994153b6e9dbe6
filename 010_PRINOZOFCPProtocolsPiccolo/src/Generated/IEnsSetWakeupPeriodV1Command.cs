/*
 * Sets a wakeup period held in one byte, so it ranges from 0 to 255; no data comes back.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsSetWakeupPeriodV1Command : IIsSupportedCommand
    {
        Task SetWakeupPeriodAsync(byte periodMins);

        IPiccoloCommand<INullResponse> CreateCommand(byte periodMins);
    }
}
