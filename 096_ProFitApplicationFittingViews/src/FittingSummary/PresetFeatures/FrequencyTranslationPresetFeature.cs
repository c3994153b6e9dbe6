/*
 * Fills the frequency-translation rows, labelled "SpectralIq", with one row per visible preset
 * across both aids. Each row holds a single binaural cell. Its per-side value and matching
 * template come from GetFrequencyTranslationSideStatus, while base helpers decide whether each
 * side has a value and whether side indicators are forced on. A CROS transmitter side is treated
 * as having no value, and its presence can force the indicators on for the other side.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingSummary.PresetFeatures
{
  public class FrequencyTranslationPresetFeature : FittingSummaryPresetFeatureBase
  {
    public FrequencyTranslationPresetFeature(
      FittingSummaryPresetFeaturesViewModel parentViewModel)
      : base(parentViewModel)
    {
    }

    public override FittingSummaryPresetFeature PresetFeature => FittingSummaryPresetFeature.SpectralIq;

    public override string Header => UITranslator.GetString(ProFitStringKeys.FreqTransSectionHeader);

    protected override IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItemsForThisFeature(
      IVirtualHearingAid rightVha,
      IVirtualHearingAid leftVha,
      IEnumerable<int> rightPresetIndices,
      IEnumerable<int> leftPresetIndices,
      IEnumerable<int> allPresetIndices,
      FittingSide featureSupportedSide)
    {
      List<PresetFeatureDataItem> dataItemsForThisFeature = new List<PresetFeatureDataItem>(allPresetIndices.Count<int>());
      foreach (int allPresetIndex in allPresetIndices)
      {
        // Each side's status comes with its own template name through the out parameter, so a text
        // value gets the string template and a status enum gets BoolPerSideTemplate.
        object leftSideStatus = this.GetFrequencyTranslationSideStatus(leftVha, allPresetIndex, out string leftTemplateName);
        string templateName;
        object sideStatus = this.GetFrequencyTranslationSideStatus(rightVha, allPresetIndex, out templateName);
        BinauralValuesControlViewModel modelForPreset = this.CreateBinauralValuesModelForPreset("SpectralIq" + (allPresetIndex + 1).ToString(), rightPresetIndices, leftPresetIndices, allPresetIndex);
        // A side whose aid is a CROS transmitter counts as having no value, even if the preset
        // exists on it.
        bool rightSideSupported = this.IsSideSupportedAndNotTransmitterAtPresetIndex(FittingSide.Right, rightVha, allPresetIndex);
        bool leftSideSupported = this.IsSideSupportedAndNotTransmitterAtPresetIndex(FittingSide.Left, leftVha, allPresetIndex);
        BinauralValuesControlItem valuesControlItem1 = new BinauralValuesControlItem();
        valuesControlItem1.ColumnName = "SpectralIq";
        valuesControlItem1.LeftTemplateName = leftTemplateName;
        valuesControlItem1.RightTemplateName = templateName;
        valuesControlItem1.RightValue = sideStatus;
        valuesControlItem1.LeftValue = leftSideStatus;
        valuesControlItem1.RightValueExists = rightSideSupported;
        valuesControlItem1.LeftValueExists = leftSideSupported;
        BinauralValuesControlItem valuesControlItem2 = valuesControlItem1;
        modelForPreset.Items.Add(valuesControlItem2);
        // True when either aid reports the preset as disabled. That blocks the CROS-driven
        // indicator below.
        bool presetDisabledOnEitherSide = !PresetUtils.IsPresetEnabled(leftVha, allPresetIndex) || !PresetUtils.IsPresetEnabled(rightVha, allPresetIndex);
        // The |= keeps any true already set from the preset-index comparison. It also turns the
        // indicators on when the preset is enabled on both aids, at least one side has a value,
        // and either instrument is a CROS transmitter.
        modelForPreset.AlwaysShowSideIndicators |= !presetDisabledOnEitherSide && (rightSideSupported | leftSideSupported) && this.IsEitherSideCrosTransmitter();
        List<PresetFeatureDataItem> featureDataItemList = dataItemsForThisFeature;
        PresetFeatureDataItem presetFeatureDataItem1 = new PresetFeatureDataItem();
        presetFeatureDataItem1.Data = modelForPreset;
        presetFeatureDataItem1.TemplateName = "BinauralValuesTemplate";
        presetFeatureDataItem1.AutomationLabel = "SpectralIq" + (allPresetIndex + 1).ToString();
        PresetFeatureDataItem presetFeatureDataItem2 = presetFeatureDataItem1;
        featureDataItemList.Add(presetFeatureDataItem2);
      }
      return (IEnumerable<PresetFeatureDataItem>) dataItemsForThisFeature;
    }

    /// <summary>
    /// Checks in order: a missing aid, a disabled preset or an absent feature shows "---". A null
    /// preset entry shows "not available", then the existing enabled and position checks apply.
    /// </summary>
    private object GetFrequencyTranslationSideStatus(
      PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid vha,
      int presetIndex,
      out string templateName)
    {
      if (vha == null || !PresetUtils.IsPresetEnabled(vha, presetIndex))
      {
        templateName = "StringValueTemplate";
        return "---";
      }
      IFrequencyTranslationFeature component = vha.GetComponent<IFrequencyTranslationFeature>();
      if (component == null)
      {
        templateName = "StringValueTemplate";
        return "---";
      }
      // FeaturePresets is indexed directly by the preset index, so the index must be in range for
      // the feature's preset list.
      IFrequencyTranslationFeaturePreset featurePreset = component.FeaturePresets[presetIndex];
      if (featurePreset == null)
      {
        templateName = "StringValueTemplate";
        return UITranslator.GetString(ProFitStringKeys.NotAvailable);
      }
      // When the adjustment is not enabled the feature shows "not fittable"; otherwise its Position
      // decides whether the side shows as on or off.
      if (!featurePreset.IsFrequencyTranslationEnabled.Enabled)
      {
        templateName = "StringValueTemplate";
        return UITranslator.GetString(ProFitStringKeys.NotFittable);
      }
      templateName = "BoolPerSideTemplate";
      return featurePreset.IsFrequencyTranslationEnabled.Position ? BoolPerSideStatus.Enabled : BoolPerSideStatus.Disabled;
    }
  }
}
