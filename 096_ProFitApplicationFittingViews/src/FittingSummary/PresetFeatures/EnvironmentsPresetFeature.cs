/*
 * Lists each preset's environment name for the right and left sides, one row per preset index.
 * Each row is wrapped together with a one-based display number and an auto-streaming flag for the
 * label template. The flag is true when either side lists the preset among its auto-streaming
 * presets. Name text comes from GetPresetDisplayText, which distinguishes a missing side, a preset
 * that is not fitted, and a normal localized environment name.
 */
using PRINOZO.VirtualFitting.HearingAid;

using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

using ProFitStringEnums;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.FittingSummary.PresetFeatures
{
    public class EnvironmentsPresetFeature : FittingSummaryPresetFeatureBase
    {
        public EnvironmentsPresetFeature(FittingSummaryPresetFeaturesViewModel parentViewModel)
            : base(parentViewModel)
        {
        }

        public override FittingSummaryPresetFeature PresetFeature => FittingSummaryPresetFeature.PresetEnvironments;

        public override string Header => UITranslator.GetString(ProFitStringKeys.Header_2576_PresetEnvironments);

        protected override IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItemsForThisFeature(IVirtualHearingAid rightVha, IVirtualHearingAid leftVha, IEnumerable<int> rightPresetIndices, IEnumerable<int> leftPresetIndices, IEnumerable<int> allPresetIndicies, FittingSide featureSupportedSide)
        {
            var entries = new List<PresetFeatureDataItem>(allPresetIndicies.Count());

            foreach (var presetIndex in allPresetIndicies)
            {
                // Presets are zero-based internally and one-based on screen: index 2 is shown and
                // named as Memory3.
                var displayIndex = presetIndex + 1;

                var rowData = CreateBinauralValuesModelForPreset("Memory" + displayIndex, rightPresetIndices, leftPresetIndices, presetIndex, true);
                rowData.Items.Add(new BinauralValuesControlItem
                {
                    ColumnName = "MemoryNames",
                    TemplateName = "MemoryEnvironmentValuesTemplate",
                    RightValue = GetPresetDisplayText(rightVha, presetIndex),
                    LeftValue = GetPresetDisplayText(leftVha, presetIndex),
                    RightValueExists = IsSideSupportedAtPresetIndex(FittingSide.Right, rightVha, presetIndex),
                    LeftValueExists = IsSideSupportedAtPresetIndex(FittingSide.Left, leftVha, presetIndex)
                });

                // find out if auto streaming is enabled. We don't supply the memory name here, because that is contained in the main data model.
                var isAutoStreamingEnabled = false;

                if (rightVha != null)
                {
                    // The right side is checked first. The left side is consulted only if the
                    // right does not flag the preset, so the result is true if either side lists
                    // it. For example, if index 1 is missing on the right but present on the left,
                    // the flag is true.
                    isAutoStreamingEnabled = rightVha.PresetConfiguration.AutoStreamingPresets.Contains(presetIndex);
                }

                if (!isAutoStreamingEnabled && leftVha != null)
                {
                    isAutoStreamingEnabled = leftVha.PresetConfiguration.AutoStreamingPresets.Contains(presetIndex);
                }

                entries.Add(new PresetFeatureDataItem
                {
                    TemplateName = "MemoryEnvironmentLabelsTemplate",
                    Data = Tuple.Create(displayIndex, isAutoStreamingEnabled, rowData),
                    AutomationLabel = "Memory" + displayIndex
                });
            }

            return entries;
        }

        private string GetPresetDisplayText(IVirtualHearingAid vha, int presetIndex)
        {
            // A missing side gives empty text, unlike the CROS feature, which shows
            // DISABLED_DATA_TEXT for a missing side.
            if (vha == null)
            {
                return string.Empty;
            }

            // A preset index not among the side's fitting presets shows the disable-preset text
            // instead of an environment name.
            if (!vha.PresetConfiguration.FittingPresets.Contains(presetIndex))
            {
                return UITranslator.GetString(ProFitStringKeys.Tooltip_1420_DisablePreset);
            }

            return PresetUtils.GetLocalizedCurrentEnvironmentName(vha, presetIndex, false);
        }
    }
}
