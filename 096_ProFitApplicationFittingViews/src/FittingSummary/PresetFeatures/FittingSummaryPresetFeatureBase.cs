/*
 * Builds the rows of a fitting summary grid for one hearing-aid feature. Subclasses supply the
 * feature, its header text and the per-preset rows, while this base gathers the inputs and offers
 * shared helpers. GetPresetFeatureDataItems collects each side's fitting preset indices and the
 * visible indices across both aids, then passes them with the parent view model's
 * FeatureSupportedSide to the subclass override. The helpers build binaural value models, decide
 * whether a side has a value at a preset, detect a CROS transmitter, and turn adjustment
 * collections into one row per preset. The two adjustment helpers read the aids cached in the
 * constructor, not aids passed to GetPresetFeatureDataItems.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.FittingSummary.PresetFeatures
{
  public abstract class FittingSummaryPresetFeatureBase : IFittingSummaryPresetFeature
  {
    /// <summary>
    /// Text shown for a disabled preset. The helpers below and the subclasses also write "---" as a
    /// literal, so changing only this constant leaves their output unchanged.
    /// </summary>
    protected const string DISABLED_DATA_TEXT = "---";
    /// <summary>
    /// Names of data templates that the view resolves by string. The helpers below also repeat
    /// these names as literals.
    /// </summary>
    protected const string BoolPerSideTemplate = "BoolPerSideTemplate";
    protected const string StringValueTemplate = "StringValueTemplate";
    protected const string BinauralValuesTemplate = "BinauralValuesTemplate";
    /// <summary>
    /// Supplies the instruments, the supported side, the current side and the report flag that the
    /// helpers depend on.
    /// </summary>
    protected FittingSummaryPresetFeaturesViewModel _parentViewModel;
    protected bool isEnvironmentNames;

    public abstract FittingSummaryPresetFeature PresetFeature { get; }

    public abstract string Header { get; }

    /// <summary>
    /// Called only through GetPresetFeatureDataItems. It receives each side's fitting preset
    /// indices, which are empty for a missing aid, and the visible indices across both aids. It
    /// returns the cells for this feature's rows.
    /// </summary>
    protected abstract IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItemsForThisFeature(
      PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid rightVha,
      PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid leftVha,
      IEnumerable<int> rightPresetIndices,
      IEnumerable<int> leftPresetIndices,
      IEnumerable<int> allPresetIndices,
      FittingSide featureSupportedSide);

    /// <summary>
    /// Read once in the constructor, so the value does not follow a later change of the parent's
    /// instruments.
    /// </summary>
    protected PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid LeftVha { get; }

    protected PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid RightVha { get; }

    /// <summary>
    /// Dereferences the result of GetInstrument for both sides, so a null instrument from the
    /// parent throws here, before any rows are built.
    /// </summary>
    public FittingSummaryPresetFeatureBase(FittingSummaryPresetFeaturesViewModel parentViewModel)
    {
      _parentViewModel = parentViewModel;
      LeftVha = _parentViewModel.GetInstrument(PRINOZO.Common.ComponentFramework.Data.Side.Left).VirtualHearingAid;
      RightVha = _parentViewModel.GetInstrument(PRINOZO.Common.ComponentFramework.Data.Side.Right).VirtualHearingAid;
    }

    public PresetFeatureDataItem GetHeaderData()
    {
      // The environments feature gets a separate header template. Every other feature shares
      // "HeaderTemplate".
      bool isEnvironmentsFeature = PresetFeature == FittingSummaryPresetFeature.PresetEnvironments;
      StringToGridFriendlyNameConverter friendlyNameConverter = new StringToGridFriendlyNameConverter();
      return new PresetFeatureDataItem()
      {
        Data = Tuple.Create<string, FittingSummaryPresetFeature>(Header, PresetFeature),
        TemplateName = isEnvironmentsFeature ? "MemoryHeaderTemplate" : "HeaderTemplate",
        HorizontalAlignment = HorizontalAlignment.Right,
        AutomationLabel = (friendlyNameConverter.Convert(Header, typeof (string), (object) null, CultureInfo.InvariantCulture) as string) + "Header"
      };
    }

    public IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItems(
      PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid rightVha,
      PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid leftVha)
    {
      // Starts from empty lists so that a missing aid contributes no indices instead of a null
      // sequence.
      IEnumerable<int> rightPresetIndices = (IEnumerable<int>) new List<int>();
      IEnumerable<int> leftPresetIndices = (IEnumerable<int>) new List<int>();
      if (rightVha != null)
        rightPresetIndices = rightVha.PresetConfiguration.FittingPresets;
      if (leftVha != null)
        leftPresetIndices = leftVha.PresetConfiguration.FittingPresets;
      IEnumerable<int> allPresetIndices = PresetUtils.GetVisiblePresetIndicesForAllInstruments(rightVha, leftVha);
      // Passes the aids given here, but the adjustment helpers below still read LeftVha and
      // RightVha.
      return this.GetPresetFeatureDataItemsForThisFeature(rightVha, leftVha, rightPresetIndices, leftPresetIndices, allPresetIndices, this._parentViewModel.FeatureSupportedSide);
    }

    /// <summary>
    /// Creates count placeholder rows showing "**" for use when a feature's real data is
    /// unavailable. Each label is the prefix, then the feature's numeric value, then "." and a
    /// 1-based row number: prefix "X", feature value 7 and the third row give "X7.3".
    /// </summary>
    protected IEnumerable<PresetFeatureDataItem> GetFakePresetItems(
      FittingSummaryPresetFeature feature,
      int count,
      string automationLabelPrefix)
    {
      List<PresetFeatureDataItem> presetItems = new List<PresetFeatureDataItem>(count);
      for (int index = 0; index < count; ++index)
        presetItems.Add(new PresetFeatureDataItem()
        {
          RowName = "FakeRow",
          Data = "**",
          TemplateName = "StringValueTemplate",
          AutomationLabel = string.Format(CultureInfo.InvariantCulture, "{0}{1}.{2}", automationLabelPrefix, (int) feature, index + 1)
        });
      return (IEnumerable<PresetFeatureDataItem>) presetItems;
    }

    /// <summary>
    /// Forces the side icons on when the preset lies past the last index of a non-empty side list.
    /// Right [0,1,2] with left [0,1,2,3] at preset 3 gives 3 &gt; 2 on the right, so the icons
    /// show. LastOrDefault takes the last element, not the largest, so it relies on the lists being
    /// in ascending order.
    /// </summary>
    internal BinauralValuesControlViewModel CreateBinauralValuesModelForPreset(
      string rowName,
      IEnumerable<int> rightPresetIndices,
      IEnumerable<int> leftPresetIndices,
      int presetIndex,
      bool isHeader = false)
    {
      return this.CreateBinauralValuesModel(rowName, rightPresetIndices.Any<int>() && presetIndex > rightPresetIndices.LastOrDefault<int>() || leftPresetIndices.Any<int>() && presetIndex > leftPresetIndices.LastOrDefault<int>(), isHeader);
    }

    internal BinauralValuesControlViewModel CreateBinauralValuesModel(
      string rowName,
      bool alwaysShowSideIcons = false,
      bool isHeader = false)
    {
      // The brushes are left null. Side indicator templates are set only in report mode.
      return new BinauralValuesControlViewModel((Brush) null, (Brush) null, this.GetBinauralValuesSideIndicatorTemplateName(FittingSide.Right, isHeader), this.GetBinauralValuesSideIndicatorTemplateName(FittingSide.Left, isHeader))
      {
        RowName = rowName,
        ScopeSharedSizeGroup = false,
        AlwaysShowSideIndicators = alwaysShowSideIcons
      };
    }

    /// <summary>
    /// Returns null outside report mode. In a report, Right with isHeader gives
    /// "ReportRightSideIndicatorHeaderTemplate", and Left without it gives
    /// "ReportLeftSideIndicatorTemplate".
    /// </summary>
    private string GetBinauralValuesSideIndicatorTemplateName(
      FittingSide side,
      bool isHeader)
    {
      if (!this._parentViewModel.ParentViewModel.IsReport)
        return (string) null;
      System.Text.StringBuilder templateName = new System.Text.StringBuilder();
      templateName.Append("Report");
      templateName.Append(side.ToString());
      templateName.Append("SideIndicator");
      if (isHeader)
        templateName.Append("Header");
      templateName.Append("Template");
      return templateName.ToString();
    }

    /// <summary>
    /// A side counts only if the parent's FeatureSupportedSide includes it, its aid exists, and the
    /// aid's fitting presets contain this index.
    /// </summary>
    protected bool IsSideSupportedAtPresetIndex(
      FittingSide side,
      PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid vha,
      int index)
    {
      if (!this._parentViewModel.FeatureSupportedSide.IsSideIncluded(side))
        return false;
      return vha != null && vha.PresetConfiguration.FittingPresets.Contains<int>(index);
    }

    protected bool IsSideSupportedAndNotTransmitterAtPresetIndex(
      FittingSide side,
      PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid vha,
      int index)
    {
      // With no aid or no CROS component, the null-conditional chain compares null to Transmitter,
      // which is false, so the ordinary support check still decides.
      if ((vha?.GetComponent<PRINOZO.VirtualFitting.Features.CROS.ICrosFeature>())?.CrosDeviceType == PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.Transmitter)
        return false;
      return this.IsSideSupportedAtPresetIndex(side, vha, index);
    }

    protected bool IsEitherSideCrosTransmitter()
    {
      // Hands a per-instrument check to Instruments.Either. An instrument with no virtual hearing
      // aid yields false.
      return this._parentViewModel.Instruments.Either((SideConverter<IFittingInstrument, bool>) ((fi, side) =>
      {
        PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid virtualHearingAid = fi.VirtualHearingAid;
        if (virtualHearingAid == null)
          return false;
        PRINOZO.VirtualFitting.Features.CROS.ICrosFeature component = virtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.CROS.ICrosFeature>();
        return (component != null ? new PRINOZO.Common.ComponentFramework.Data.CrosDeviceType?(component.CrosDeviceType) : new PRINOZO.Common.ComponentFramework.Data.CrosDeviceType?()).GetValueOrDefault() == PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.Transmitter;
      }));
    }

    /// <summary>
    /// Emits one row per adjustment, in the collection's order, not the order of the preset lists.
    /// Each row is named by prefix plus the 1-based memory number, so preset index 2 under "Foo"
    /// gives "Foo3". By default the cell value is the adjustment view model itself, and a disabled
    /// preset shows "---".
    /// </summary>
    protected IEnumerable<PresetFeatureDataItem> GetPresetItemsForAdjustments(
      System.Collections.ObjectModel.ObservableCollection<AcousticAnalyzer.ComfortClassAdjustmentViewModel> viewModel,
      string namePrefix,
      IEnumerable<int> rightPresetIndices,
      IEnumerable<int> leftPresetIndices,
      Func<AdjustmentBinding.IPositionAdjustmentViewModel, object> getAdjustmentFunc = null,
      object disabledValue = null,
      string templateName = "StringValueTemplate",
      bool isDirectionalityData = false)
    {
      Func<AdjustmentBinding.IPositionAdjustmentViewModel, object> func = getAdjustmentFunc;
      if (getAdjustmentFunc == null)
        func = new Func<AdjustmentBinding.IPositionAdjustmentViewModel, object>(FittingSummaryPresetFeatureBase.GetAdjustmentPlaceholderFunction);
      getAdjustmentFunc = func;
      disabledValue = disabledValue ?? "---";
      new SideHelper(this._parentViewModel.CurrentSide);
      List<PresetFeatureDataItem> presetItems = new List<PresetFeatureDataItem>();
      foreach (AcousticAnalyzer.ComfortClassAdjustmentViewModel adjustment in viewModel)
      {
        int presetIndex = adjustment.PresetIndex;
        int memoryNumber = presetIndex + 1;
        // Row naming and the forced side icons both come from the adjustment's own PresetIndex.
        BinauralValuesControlViewModel modelForPreset = this.CreateBinauralValuesModelForPreset(namePrefix + memoryNumber.ToString(), rightPresetIndices, leftPresetIndices, presetIndex);
        BinauralValuesControlItem valuesControlItem = new BinauralValuesControlItem()
        {
          ColumnName = namePrefix,
          TemplateName = templateName
        };
        if (adjustment.RightAdjustment != null)
        {
          // A preset disabled on this aid shows the disabled value even when the adjustment
          // exists. RightValueExists is still set from the support check.
          valuesControlItem.RightValue = !PresetUtils.IsPresetEnabled(this.RightVha, presetIndex) ? disabledValue : getAdjustmentFunc(adjustment.RightAdjustment);
          valuesControlItem.RightValueExists = this.IsSideSupportedAtPresetIndex(FittingSide.Right, this.RightVha, presetIndex);
          valuesControlItem.RightTemplateName = templateName;
        }
        else
        {
          // With no adjustment, a cell is filled only for a supported side, showing the disabled
          // value or the "not available" text. An unsupported side keeps the item's default value
          // and template.
          if (this.IsSideSupportedAtPresetIndex(FittingSide.Right, this.RightVha, presetIndex))
          {
            valuesControlItem.RightValue = !PresetUtils.IsPresetEnabled(this.RightVha, presetIndex) ? disabledValue : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NotAvailable);
            valuesControlItem.RightTemplateName = templateName;
          }
        }
        // The left side follows the same rules as the right, using LeftVha.
        if (adjustment.LeftAdjustment != null)
        {
          valuesControlItem.LeftValue = !PresetUtils.IsPresetEnabled(this.LeftVha, presetIndex) ? disabledValue : getAdjustmentFunc(adjustment.LeftAdjustment);
          valuesControlItem.LeftValueExists = this.IsSideSupportedAtPresetIndex(FittingSide.Left, this.LeftVha, presetIndex);
          valuesControlItem.LeftTemplateName = templateName;
        }
        else
        {
          if (this.IsSideSupportedAtPresetIndex(FittingSide.Left, this.LeftVha, presetIndex))
          {
            valuesControlItem.LeftValue = !PresetUtils.IsPresetEnabled(this.LeftVha, presetIndex) ? disabledValue : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NotAvailable);
            valuesControlItem.LeftTemplateName = templateName;
          }
        }
        modelForPreset.Items.Add(valuesControlItem);
        List<PresetFeatureDataItem> presetFeatureDataItemList = presetItems;
        PresetFeatureDataItem presetFeatureDataItem1 = new PresetFeatureDataItem();
        presetFeatureDataItem1.Data = modelForPreset;
        presetFeatureDataItem1.TemplateName = "BinauralValuesTemplate";
        presetFeatureDataItem1.IsDirectionalityData = isDirectionalityData;
        presetFeatureDataItem1.AutomationLabel = namePrefix + memoryNumber.ToString();
        PresetFeatureDataItem presetFeatureDataItem2 = presetFeatureDataItem1;
        presetFeatureDataItemList.Add(presetFeatureDataItem2);
      }
      return (IEnumerable<PresetFeatureDataItem>) presetItems;
    }

    /// <summary>
    /// Default value selector. It returns the adjustment view model unchanged so the template can
    /// bind to it directly.
    /// </summary>
    private static object GetAdjustmentPlaceholderFunction(
      AdjustmentBinding.IPositionAdjustmentViewModel adjustment)
    {
      return adjustment;
    }

    /// <summary>
    /// Formats the adjustment's current Value as its performance string. A null view model, or a
    /// null string from it, falls back to zero formatted in the current culture.
    /// </summary>
    protected string GetPositionStringValue(AdjustmentBinding.IPositionAdjustmentViewModel viewModel) => viewModel?.GetPerformanceStringForPosition(viewModel.Value) ?? 0.0.ToString(CultureInfo.CurrentCulture);

    /// <summary>
    /// Pairs the i-th view model with the i-th entry of allPresetIndices by position.
    /// allPresetIndices therefore needs at least as many entries as there are view models, or
    /// ElementAt throws. The label and row name use that position plus one, not the preset index:
    /// with indices [0,2], the second row reads preset 2 but is labelled "…2". Count and ElementAt
    /// re-enumerate the sequences on every pass.
    /// </summary>
    protected IEnumerable<PresetFeatureDataItem> GetBoolPerSidePresetItemsForAdjustments(
      IEnumerable<BinauralBooleanAdjustmentCompositeViewModel> binauralBoolViewModels,
      string namePrefix,
      IEnumerable<int> rightMemoryIndices,
      IEnumerable<int> leftMemoryIndices,
      IEnumerable<int> allPresetIndices,
      bool isDirectionalityData = false)
    {
      List<PresetFeatureDataItem> presetItems = new List<PresetFeatureDataItem>();
      for (int index1 = 0; index1 < binauralBoolViewModels.Count<BinauralBooleanAdjustmentCompositeViewModel>(); ++index1)
      {
        int memoryNumber = index1 + 1;
        BinauralBooleanAdjustmentCompositeViewModel adjustment = binauralBoolViewModels.ElementAt<BinauralBooleanAdjustmentCompositeViewModel>(index1);
        int presetIndex = allPresetIndices.ElementAt<int>(index1);
        // Existence of a value depends only on support at the preset, not on whether the preset is
        // enabled.
        BinauralValuesControlItem valuesControlItem = new BinauralValuesControlItem()
        {
          ColumnName = namePrefix,
          RightValueExists = this.IsSideSupportedAtPresetIndex(FittingSide.Right, this.RightVha, presetIndex),
          LeftValueExists = this.IsSideSupportedAtPresetIndex(FittingSide.Left, this.LeftVha, presetIndex)
        };
        // A disabled preset shows plain "---" text. An enabled one shows the tri-state status
        // through the bool template.
        if (!PresetUtils.IsPresetEnabled(this.RightVha, presetIndex))
        {
          valuesControlItem.RightTemplateName = "StringValueTemplate";
          valuesControlItem.RightValue = "---";
        }
        else
        {
          valuesControlItem.RightTemplateName = "BoolPerSideTemplate";
          valuesControlItem.RightValue = FittingSummaryPresetFeatureBase.GetBoolPerSideStatus(adjustment.RightAdjustment);
        }
        if (!PresetUtils.IsPresetEnabled(this.LeftVha, presetIndex))
        {
          valuesControlItem.LeftTemplateName = "StringValueTemplate";
          valuesControlItem.LeftValue = "---";
        }
        else
        {
          valuesControlItem.LeftTemplateName = "BoolPerSideTemplate";
          valuesControlItem.LeftValue = FittingSummaryPresetFeatureBase.GetBoolPerSideStatus(adjustment.LeftAdjustment);
        }
        BinauralValuesControlViewModel modelForPreset = this.CreateBinauralValuesModelForPreset(namePrefix + memoryNumber.ToString(), rightMemoryIndices, leftMemoryIndices, presetIndex, false);
        modelForPreset.Items.Add(valuesControlItem);
        presetItems.Add(new PresetFeatureDataItem()
        {
          Data = modelForPreset,
          TemplateName = "BinauralValuesTemplate",
          IsDirectionalityData = isDirectionalityData,
          AutomationLabel = namePrefix + memoryNumber.ToString()
        });
      }
      return (IEnumerable<PresetFeatureDataItem>) presetItems;
    }

    /// <summary>
    /// Maps a null or not-enabled adjustment to NotSupported. An enabled, selected one gives
    /// Enabled, and an enabled, unselected one gives Disabled.
    /// </summary>
    private static BoolPerSideStatus GetBoolPerSideStatus(
      IBooleanAdjustmentViewModel adjustment)
    {
      if (adjustment == null || !adjustment.IsEnabled)
        return BoolPerSideStatus.NotSupported;
      return !adjustment.IsSelected ? BoolPerSideStatus.Disabled : BoolPerSideStatus.Enabled;
    }
  }
}
