namespace PRINOZO.Common.EAModel.Tones
{
    /// <summary>
    /// The limits of the device's tone sequences: the frequency range in Hz and the number of tones.
    /// </summary>
    public interface IToneSequenceLimitProvider
    {
        int LowerFrequencyLimit { get; }

        int UpperFrequencyLimit { get; }

        int MaxToneCount { get; }
    }
}
