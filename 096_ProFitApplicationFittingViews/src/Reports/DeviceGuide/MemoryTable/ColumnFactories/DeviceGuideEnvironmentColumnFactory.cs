/*
 * Fills the environment column per preset, checking in a fixed order. Bluetooth-streaming and
 * universal-watch-sound environments show "---", even when the preset is also a mobile preset.
 * Mobile presets then show the audio streaming memory text. The one Normal preset that matches the
 * star-normal index gets a starred label. All other presets show the translated label of their
 * environment position.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories
{
    public class DeviceGuideEnvironmentColumnFactory : ProgramTableColumnFactory
    {
        protected override string ColumnName => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.CommonTable_EnvironmentLabel);

        protected override string GetValue(int presetIndex, IVirtualHearingAid vha)
        {
            // The environments feature and the preset's environment are read first because the
            // type check below must run before the mobile-preset check.
            var environmentsFeature = vha.GetComponent<IEnvironmentsFeature>();
            var currentEnvironment = environmentsFeature.FeaturePresets[presetIndex].Environment;
            if (currentEnvironment.Position.EnvironmentType is EnvironmentType.BluetoothStreaming or EnvironmentType.UniversalWatchSound)
            {
                return "---";
            }

            if (vha.PresetConfiguration.MobilePresets.Count != 0 && vha.PresetConfiguration.MobilePresets.Contains(presetIndex))
            {
                // AudioStreaming memory, not mobile app.
                return DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_AudioStreamingMemory);
            }

            // Normal * environment
            if (currentEnvironment.Position == EnvironmentName.Normal && presetIndex == environmentsFeature.GetStarNormalPresetIndex())
            {
                return DeviceGuideTranslator.GetMelverexString("Adjustment_Environment_NormalStar");
            }
            else
            {
                // The label key comes from the environment's position map entry for its current
                // position, then goes through the translator.
                return DeviceGuideTranslator.GetMelverexString(currentEnvironment.PositionMap[currentEnvironment.Position].LabelStringKey);
            }
        }
    }
}
