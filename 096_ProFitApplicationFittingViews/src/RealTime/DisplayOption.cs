namespace ProFit.Application.FittingViews.RealTime
{
    public enum DisplayOption
    {
        // Order here should not be changed. The ordinal values are used to select the correct image resource
        AudiometricThresholds,
        /// <summary>
        /// Ordinals run from 0 for AudiometricThresholds to 4 for MaxOutput.
        /// </summary>
        SoftTarget,
        AverageTarget,
        LoudTarget,
        MaxOutput,

        // 096 Reports: the verification legend's noise floor, placed last so the image ordinals above stay
        NoiseFloor = 5,

        // the real-time capture's names (042) for the declared options (image ordinals)
        Average = AverageTarget,
        Loud = LoudTarget,
        Pta = AudiometricThresholds,
        Soft = SoftTarget
    }
}
