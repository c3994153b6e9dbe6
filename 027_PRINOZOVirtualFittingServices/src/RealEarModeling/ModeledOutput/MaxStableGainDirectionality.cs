namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput
{
    /// <summary>
    /// The microphone mode a max stable gain spectrum is measured for. NotApplicable, the default, stands for
    /// "no mode" (no max stable gain spectrum applies).
    /// </summary>
    public enum MaxStableGainDirectionality
    {
        NotApplicable,
        Omni,
        Directional,
        HfDirectional,
        Immersion,

        // 065: its spellings
        Dir = Directional,
        HighFrequencyDirectional = HfDirectional,
    }
}
