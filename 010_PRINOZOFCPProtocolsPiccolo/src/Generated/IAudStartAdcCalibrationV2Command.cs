/*
 * Starts ADC calibration with four averaging counts numbered 1 to 4. Each is a byte, so each is at
 * most 255.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStartAdcCalibrationV2Command : IIsSupportedCommand
    {
        Task StartAdcCalibrationAsync(byte numCalsToAverage1, byte numCalsToAverage2, byte numCalsToAverage3, byte numCalsToAverage4);
        IPiccoloCommand<INullResponse> CreateCommand(byte numCalsToAverage1, byte numCalsToAverage2, byte numCalsToAverage3, byte numCalsToAverage4);
    }
}
