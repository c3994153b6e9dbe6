/*
 * Wraps a real-time data type as a list item whose shown text, returned by ToString, is a
 * translated name that can switch to shorter labels when frequency translation is enabled.
 */
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.RealTimeCapture
{
    public class RealTimeViewItem
    {
        string _Name;
        RealTimeDataType _DisplayMode;
        public RealTimeViewItem(RealTimeDataType displayMode)
        {
            _DisplayMode = displayMode;
            DetermineName(false);
        }

        public override string ToString()
        {
            return _Name;
        }

        /// <summary>
        /// CurrentLevel and FrequencyTranslation use the shorter Level and Frequency strings when
        /// the flag is true; Spectrum ignores the flag. Any other type leaves _Name as it was,
        /// which is null after construction. The constructor passes false, so callers must call
        /// this again with true to switch labels.
        /// </summary>
        public void DetermineName(bool frequencyTranslationEnabled)
        {
            switch (_DisplayMode)
            {
                case RealTimeDataType.CurrentLevel:
                    _Name = frequencyTranslationEnabled ? UITranslator.GetString(ProFitStringKeys.RealTimeView_Level) : UITranslator.GetString(ProFitStringKeys.RealTimeView_CurrentLevel);
                    return;
                case RealTimeDataType.Spectrum:
                    _Name = UITranslator.GetString(ProFitStringKeys.RealTimeView_Spectrum);
                    return;
                case RealTimeDataType.FrequencyTranslation:
                    _Name = frequencyTranslationEnabled ? UITranslator.GetString(ProFitStringKeys.RealTimeView_Frequency) : UITranslator.GetString(ProFitStringKeys.RealTimeView_FrequencyTranslation);
                    return;
            }
        }
    }
}
