using PRINOZO.Common.EAModel;

namespace PRINOZO.VirtualFitting.Services.ThresholdKneepointUpdate
{
    /// <summary>
    /// Sets the threshold kneepoints of a program from the environment it is in (acoustic or not, music, disabled).
    /// </summary>
    public interface IThresholdKneepointUpdateService
    {
        void UpdateThresholdKneepoints(int presetIndex, bool isNonAcoustic, bool isMusic, bool isDisabled);

        void UpdateThresholdKneepoints(MecoModelInputSource modelInputSource, bool isNonAcoustic, bool isMusic, bool isDisabled);
    }
}
