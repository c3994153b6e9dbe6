namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// The kind of sound of an indicator style: the group levels move the speech and tone levels by it.
    /// </summary>
    public enum IndicatorStyleCategory
    {
        Speech,
        Tone,
        Cadenza,

        /// <summary>The spellings the indicator groups and rules use for the tone and speech levels.</summary>
        Tonality = Tone,
        Audibility = Speech,
        PureTone = Tone,
        ToneOrWarble = Tone,
        Voice = Speech,
        Ringtone = Tone,
    }
}
