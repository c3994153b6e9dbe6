/*
 * Builds the spatial-adaptation rows from the sound manager's directionality class of type
 * SpatialAdaptation. Each side's adjustment is shown as the performance string for its current
 * position, and every row is flagged as directionality data.
 */
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.CommonViewModels;

namespace ProFit.Application.FittingViews.FittingSummary.PresetFeatures
{
  public class SpatialAdaptationPresetFeature : FittingSummaryPresetFeatureBase
  {
    private readonly SoundManagerViewModel _soundManagerViewModel;

    public SpatialAdaptationPresetFeature(
      FittingSummaryPresetFeaturesViewModel parentViewModel,
      SoundManagerViewModel acousticAnalyzerViewModel)
      : base(parentViewModel)
    {
      this._soundManagerViewModel = acousticAnalyzerViewModel;
    }

    public override FittingSummaryPresetFeature PresetFeature => FittingSummaryPresetFeature.SpatialAdaptation;

    public override string Header => UITranslator.GetString(ProFitStringKeys.Adapt_DirectionalityTitle);

    protected override IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItemsForThisFeature(
      IVirtualHearingAid rightVha,
      IVirtualHearingAid leftVha,
      IEnumerable<int> rightPresetIndices,
      IEnumerable<int> leftPresetIndices,
      IEnumerable<int> allPresetIndicies,
      FittingSide featureSupportedSide)
    {
      // Takes the first directionality class whose type is SpatialAdaptation. A null view model or
      // class list yields null here.
      ComfortClassViewModel comfortClassViewModel = this._soundManagerViewModel?.DirectionalityClasses?.FirstOrDefault<ComfortClassViewModel>((Func<ComfortClassViewModel, bool>) (x => x.ClassType == AdjustmentClassType.SpatialAdaptation));
      // Falls back to one placeholder row per visible preset when the class is missing, is not a
      // SpatialAwarenessClassViewModel, or has no adjustment collection.
      if (!(comfortClassViewModel is SpatialAwarenessClassViewModel classAdjustmentViewModel) || classAdjustmentViewModel.ComfortClassAdjustments == null)
        return this.GetFakePresetItems(this.PresetFeature, allPresetIndicies.Count<int>(), "SpatialAdaptation");
      // The rows follow the adjustment collection, not allPresetIndicies. Cell values come from
      // GetPositionStringValue.
      return this.GetPresetItemsForAdjustments(classAdjustmentViewModel.ComfortClassAdjustments, "SpatialAdaptation", rightPresetIndices, leftPresetIndices, new Func<AdjustmentBinding.IPositionAdjustmentViewModel, object>(this.GetPositionStringValue), isDirectionalityData: true);
    }
  }
}
