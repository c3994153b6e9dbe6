/*
 * Event data carrying a preset index and the new phrase name for that preset.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    public class IndicatorPhraseNameChangedEventArgs : EventArgs
    {
        public int PresetIndex { get; }

        public string IndicatorPhraseName { get; }

        public IndicatorPhraseNameChangedEventArgs(int presetIndex, string indicatorPhraseName)
        {
            PresetIndex = presetIndex;
            IndicatorPhraseName = indicatorPhraseName;
        }
    }
}
