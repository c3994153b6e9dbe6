/*
 * Starts ADC calibration with no arguments; completion is the only result.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStartAdcCalibrationV1Command : IIsSupportedCommand
    {
        Task StartAdcCalibrationAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
