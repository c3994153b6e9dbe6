/*
 * A change-notifying calibration value with a settable flag for caching results.
 */
namespace PRINOZO.Common.EAModel
{
    public interface IMicrophoneCalibration : IModelChangeNotifier
    {
        double Value { get; }
        bool CacheResult { get; set; }
    }
}
