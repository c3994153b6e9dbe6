/*
 * Produces one summary row per preset index, each with a single "Cros" column that holds a right
 * and a left status string. Each side's status is read from that side's CROS feature preset and
 * translated into localized text. A missing hearing aid or a disabled preset gives
 * DISABLED_DATA_TEXT instead. Whether each side's value exists is decided separately by the base
 * class's IsSideSupportedAtPresetIndex, so a status string can be present while its side is marked
 * as not existing.
 */
using PRINOZO.VirtualFitting.Features.CROS;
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
    public class CrosPresetFeature : FittingSummaryPresetFeatureBase
    {
        public CrosPresetFeature(FittingSummaryPresetFeaturesViewModel parentViewModel)
            : base(parentViewModel)
        {
        }

        public override FittingSummaryPresetFeature PresetFeature => FittingSummaryPresetFeature.Cros;

        public override string Header => UITranslator.GetString(ProFitStringKeys.Header_4304_CROS);

        protected override IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItemsForThisFeature(IVirtualHearingAid rightVha, IVirtualHearingAid leftVha, IEnumerable<int> rightPresetIndices, IEnumerable<int> leftPresetIndices, IEnumerable<int> allPresetIndicies, FittingSide featureSupportedSide)
        {
            // Count() enumerates the index sequence once just to size the list, and the loop below
            // enumerates it a second time.
            var entries = new List<PresetFeatureDataItem>(allPresetIndicies.Count());

            foreach (var presetIndex in allPresetIndicies)
            {
                var leftStatus = GetCrosSideStatus(leftVha, presetIndex);
                var rightStatus = GetCrosSideStatus(rightVha, presetIndex);

                // Row and automation names are one-based: preset index 0 becomes "Cros1".
                var rowData = CreateBinauralValuesModelForPreset("Cros" + (presetIndex + 1), rightPresetIndices, leftPresetIndices, presetIndex);
                rowData.Items.Add(new BinauralValuesControlItem
                {
                    ColumnName = "Cros",
                    TemplateName = StringValueTemplate,
                    RightValue = rightStatus,
                    LeftValue = leftStatus,
                    RightValueExists = IsSideSupportedAtPresetIndex(FittingSide.Right, rightVha, presetIndex),
                    LeftValueExists = IsSideSupportedAtPresetIndex(FittingSide.Left, leftVha, presetIndex)
                });

                entries.Add(new PresetFeatureDataItem
                {
                    Data = rowData,
                    TemplateName = BinauralValuesTemplate,
                    AutomationLabel = "Cros" + (presetIndex + 1)
                });
            }

            return entries;
        }

        private string GetCrosSideStatus(IVirtualHearingAid vha, int presetIndex)
        {
            // The null and enabled checks come first, so the component lookup below runs only for
            // a present hearing aid with an enabled preset.
            if (vha == null || !PresetUtils.IsPresetEnabled(vha, presetIndex))
            {
                return DISABLED_DATA_TEXT;
            }

            // presetIndex is used directly as an index into FeaturePresets, so it must be within
            // that collection's range. The result of GetComponent is not checked for null.
            var crosPreset = vha.GetComponent<ICrosFeature>().FeaturePresets[presetIndex];

            // A preset with no CROS data is shown as Off rather than as disabled.
            if (crosPreset == null)
            {
                return UITranslator.GetString(ProFitStringKeys.Translation_732_Off);
            }
            else if (crosPreset.CrosBiCrosMode.Position == CrosBiCrosMode.HearingAidOnly)
            {
                return UITranslator.GetString(ProFitStringKeys.Translation_3672_On);
            }
            else if (crosPreset.CrosBiCrosMode.Position == CrosBiCrosMode.Cros)
            {
                return UITranslator.GetString(ProFitStringKeys.Translation_7310_CROS);
            }
            else if (crosPreset.CrosBiCrosMode.Position == CrosBiCrosMode.BiCros)
            {
                return UITranslator.GetString(ProFitStringKeys.Translation_9869_BI_CROS);
            }

            // Any mode value other than the three above yields null as the displayed status.
            return null;
        }
    }
}
