/*
 * Takes four byte averaging counts like V2, but its parameters are numbered 0 to 3 instead of 1 to
 * 4.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudStartAdcCalibrationV3Command : IIsSupportedCommand
    {
        Task StartAdcCalibrationAsync(byte numCalsToAverage0, byte numCalsToAverage1, byte numCalsToAverage2, byte numCalsToAverage3);
        IPiccoloCommand<INullResponse> CreateCommand(byte numCalsToAverage0, byte numCalsToAverage1, byte numCalsToAverage2, byte numCalsToAverage3);
    }
}
