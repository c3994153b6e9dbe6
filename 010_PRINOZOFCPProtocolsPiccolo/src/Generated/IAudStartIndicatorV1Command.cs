/*
 * Starts the indicator, passing a byte count from 0 to 255.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStartIndicatorV1Command : IIsSupportedCommand
    {
        Task StartIndicatorAsync(byte count);
        IPiccoloCommand<INullResponse> CreateCommand(byte count);
    }
}
