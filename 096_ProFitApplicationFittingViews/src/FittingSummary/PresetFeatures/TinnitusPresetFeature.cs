/*
 * Fills the tinnitus rows with one text cell per side for each visible preset across both aids.
 * The per-side text comes from GetTinnitusSideStatus. A CROS transmitter side is treated as having
 * no value, and the side indicators are forced on the same way as for other per-preset features.
 */
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingViews.FittingSummary.PresetFeatures
{
  public class TinnitusPresetFeature : FittingSummaryPresetFeatureBase
  {
    public TinnitusPresetFeature(FittingSummaryPresetFeaturesViewModel parentViewModel)
      : base(parentViewModel)
    {
    }

    public override FittingSummaryPresetFeature PresetFeature => FittingSummaryPresetFeature.Tinnitus;

    public override string Header => UITranslator.GetString(ProFitStringKeys.TinnitusFeatureName);

    protected override IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItemsForThisFeature(
      IVirtualHearingAid rightVha,
      IVirtualHearingAid leftVha,
      IEnumerable<int> rightPresetIndices,
      IEnumerable<int> leftPresetIndices,
      IEnumerable<int> allPresetIndicies,
      FittingSide featureSupportedSide)
    {
      List<PresetFeatureDataItem> dataItemsForThisFeature = new List<PresetFeatureDataItem>(allPresetIndicies.Count<int>());
      foreach (int allPresetIndicy in allPresetIndicies)
      {
        // The left status is computed first. Both sides use the same string template because every
        // status here is text.
        string tinnitusSideStatus1 = this.GetTinnitusSideStatus(leftVha, allPresetIndicy);
        string tinnitusSideStatus2 = this.GetTinnitusSideStatus(rightVha, allPresetIndicy);
        BinauralValuesControlViewModel modelForPreset = this.CreateBinauralValuesModelForPreset("Tinnitus" + (allPresetIndicy + 1).ToString(), rightPresetIndices, leftPresetIndices, allPresetIndicy);
        // A side whose aid is a CROS transmitter is marked as having no value at this preset.
        bool supportedAndNotTransmitter1 = this.IsSideSupportedAndNotTransmitterAtPresetIndex(FittingSide.Right, rightVha, allPresetIndicy);
        bool supportedAndNotTransmitter2 = this.IsSideSupportedAndNotTransmitterAtPresetIndex(FittingSide.Left, leftVha, allPresetIndicy);
        modelForPreset.Items.Add(new BinauralValuesControlItem()
        {
          ColumnName = "Tinnitus",
          TemplateName = "StringValueTemplate",
          RightValue = tinnitusSideStatus2,
          LeftValue = tinnitusSideStatus1,
          RightValueExists = supportedAndNotTransmitter1,
          LeftValueExists = supportedAndNotTransmitter2
        });
        // True when either aid reports the preset as disabled. That suppresses the CROS-driven
        // side indicators on the next line.
        bool flag = !PresetUtils.IsPresetEnabled(leftVha, allPresetIndicy) || !PresetUtils.IsPresetEnabled(rightVha, allPresetIndicy);
        modelForPreset.AlwaysShowSideIndicators |= !flag && (supportedAndNotTransmitter1 | supportedAndNotTransmitter2) && this.IsEitherSideCrosTransmitter();
        dataItemsForThisFeature.Add(new PresetFeatureDataItem()
        {
          Data = modelForPreset,
          TemplateName = "BinauralValuesTemplate",
          AutomationLabel = "Tinnitus" + (allPresetIndicy + 1).ToString()
        });
      }
      return (IEnumerable<PresetFeatureDataItem>) dataItemsForThisFeature;
    }

    /// <summary>
    /// Checks in order: a missing aid, a disabled preset or an absent tinnitus feature gives "---".
    /// A null preset entry or a non-enabled stimulus mode adjustment gives "not available".
    /// </summary>
    private string GetTinnitusSideStatus(IVirtualHearingAid vha, int presetIndex)
    {
      if (vha == null || !PresetUtils.IsPresetEnabled(vha, presetIndex))
        return "---";
      ITinnitusFeature component = vha.GetComponent<ITinnitusFeature>();
      if (component == null)
        return "---";
      if (component.FeaturePresets[presetIndex] == null || !component.FeaturePresets[presetIndex].TinnitusStimulusMode.Enabled)
        return UITranslator.GetString(ProFitStringKeys.NotAvailable);
      // With the stimulus off, the side shows "not fittable". Otherwise it shows the category
      // label for the modulation rate's current position.
      return !component.FeaturePresets[presetIndex].IsStimulusEnabled() ? UITranslator.GetString(ProFitStringKeys.NotFittable) : component.FeaturePresets[presetIndex].RateOfStimulusModulation.GetCatLabelForCurrentPosition<TinnitusModulation>();
    }
  }
}
