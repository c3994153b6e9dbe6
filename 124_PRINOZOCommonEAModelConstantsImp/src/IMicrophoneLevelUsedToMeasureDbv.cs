namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// Sound pressure level at which the microphone sensitivity is measured, in dB SPL.
    /// </summary>
    public interface IMicrophoneLevelUsedToMeasureDbv
    {
        double Value { get; }
    }
}
