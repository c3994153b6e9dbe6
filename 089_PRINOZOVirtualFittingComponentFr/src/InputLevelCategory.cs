namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Input level band of a target or response; FittingSpectrum.GetInputLevelCategory sorts input levels into it.
    /// </summary>
    public enum InputLevelCategory
    {
        Soft,
        Moderate,
        Loud,
        Max,

        /// <summary>Spellings of the speech levels (50, 65 and 80 dB) that feature files use.</summary>
        SpeechSoft = Soft,
        SpeechModerate = Moderate,
        SpeechLoud = Loud,
        Quiet = Soft,

        /// <summary>Target match's spelling for the maximum-output level (<see cref="Max"/>).</summary>
        MPO = Max,

        // The gain acclimation's (004) level: its 65 dB (moderate) target.
        Level3 = Moderate,

        // 065: the fitting logic's spellings (VerySoft: GetInputLevelCategory sorts a very soft level as Soft; MPOSweep: the maximum-output sweep)
        VerySoft = Soft,
        SoftInput = Soft,
        Average = Moderate,
        Medium = Moderate,
        Mid = Moderate,
        ModerateInput = Moderate,
        LoudInput = Loud,
        Maximum = Max,
        MaximumOutput = Max,
        MPOSweep = Max,

        // 096: the real-ear view's spelling of the 65 dB speech level
        L65 = Moderate,
    }
}
