/*
 * Command contract that starts ADC calibration with four integer counts passed as separate
 * arguments, unlike the argument-free variant; it returns no result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAdcCalibrationV2 instead.")]
    public interface IAudioStartAdcCalibrationCommandV2 : IHasCommandCode, IHasCapabilityBit
    {
        Task StartAdcCalibrationAsync(int calibrationCount1, int calibrationCount2, int calibrationCount3, int calibrationCount4);
    }
}
