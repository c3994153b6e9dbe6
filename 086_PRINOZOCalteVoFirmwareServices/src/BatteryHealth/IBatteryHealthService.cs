/*
 * Contract for one asynchronous call that reads and evaluates the device battery and returns a
 * BatteryHealthResult.
 */
using System.Threading.Tasks;
using PRINOZO.CalteVo.FirmwareServices.BatteryHealth.Implementation;

namespace PRINOZO.CalteVo.FirmwareServices.BatteryHealth
{
    public interface IBatteryHealthService
    {
        Task<BatteryHealthResult> ReadAndEvaluateBatteryAsync();
    }
}
