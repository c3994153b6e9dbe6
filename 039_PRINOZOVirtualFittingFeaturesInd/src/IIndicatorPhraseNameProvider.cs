using System;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// The name of the phrase a preset's memory indicator speaks.
    /// </summary>
    public interface IIndicatorPhraseNameProvider
    {
        event EventHandler<IndicatorPhraseNameChangedEventArgs> IndicatorPhraseNameChanged;

        string GetIndicatorPhraseName(int presetIndex);
    }
}
