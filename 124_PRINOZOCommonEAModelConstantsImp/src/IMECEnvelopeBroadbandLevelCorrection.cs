namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// Correction of the channel level detector for broadband input, in dB.
    /// </summary>
    public interface IMECEnvelopeBroadbandLevelCorrection
    {
        double Value { get; }
    }
}
