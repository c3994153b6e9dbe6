namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// Tells the mirror rules of the other side whether this side is setting the default phrase of a preset.
    /// </summary>
    public interface IIndicatorPhraseChanging
    {
        bool SettingDefaultIndicatorPhrase(int? presetIndex);
    }
}
