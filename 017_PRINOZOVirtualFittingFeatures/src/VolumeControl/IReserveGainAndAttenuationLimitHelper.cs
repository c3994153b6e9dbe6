namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// Keeps reserve gain and attenuation limit on positions that the current step size allows.
    /// </summary>
    public interface IReserveGainAndAttenuationLimitHelper
    {
        int TranslateCurrentReserveGainForStepSize(int oldStepSize, int newStepSize);

        int GetClosestValidReserveGainForStepSize(int desiredReserveGain, int stepSize);

        int TranslateCurrentAttenuationLimitForStepSize(int oldStepSize, int newStepSize);

        void SetupPositionMapForReserveGainBasedOnStepSize(int stepSize);

        void SetupPositionMapForAttenuationLimitBasedOnStepSize(int stepSize);
    }
}
