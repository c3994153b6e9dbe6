/*
 * Command contract that starts ADC calibration with no arguments; the task completes without a
 * result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAdcCalibrationV1 instead.")]
    public interface IAudioStartAdcCalibrationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StartAdcCalibrationAsync();
    }
}
