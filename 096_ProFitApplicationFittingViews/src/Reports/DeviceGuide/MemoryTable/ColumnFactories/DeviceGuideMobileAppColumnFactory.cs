/*
 * Fills the mobile app column per preset, checking in a fixed order. Telecoil environments show
 * "none", and Bluetooth-streaming or universal-watch-sound environments show "---". When always-on
 * adaptive tuning is active, the first preset shows the always-adaptive label. Custom presets show
 * the mobile text. Every other preset shows the indicator phrase name that the indicators feature
 * provides for that preset.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories
{
    public class DeviceGuideMobileAppColumnFactory : ProgramTableColumnFactory
    {
        protected override string ColumnName => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_AppLabel);

        protected override string GetValue(int presetIndex, IVirtualHearingAid vha)
        {
            var presetEnvironment = vha.GetPresetEnvironment(presetIndex);
            
            // Stream memory
            var environmentType = presetEnvironment.EnvironmentType;
            if (environmentType == EnvironmentType.Telecoil)
            {
                return DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_None);
            }

            if (environmentType == EnvironmentType.BluetoothStreaming || environmentType == EnvironmentType.UniversalWatchSound)
            {
                return "---";
            }

            // alwaysAdaptiveMode label
            var alwaysOnAdaptiveMode = vha.GetComponent<IAdaptiveTuningFeature>()?.AlwaysOnAdaptiveTuning?.Position;
            // The "?? false" treats a missing adaptive tuning feature or setting as off. Only
            // preset index 0 gets the label, so later presets continue to the checks below.
            if ((alwaysOnAdaptiveMode ?? false) && presetIndex == 0)
            {
                return DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_AlwaysAdaptiveLabel);
            }

            // The phrase name is obtained by treating the indicators feature as an
            // IIndicatorPhraseNameProvider and asking it for this preset index.
            return (vha.IsCustomPreset(presetIndex)
                ? DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_Mobile)
                : ((vha.GetComponent<IIndicatorsFeature>() as IIndicatorPhraseNameProvider).GetIndicatorPhraseName(presetIndex)));
        }
    }
}
