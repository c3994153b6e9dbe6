/*
 * Presents a set of indicators as one three-state on/off adjustment. Position is 0 when every
 * relevant enabled indicator is off, 1 when all of them are on, and 2 when they disagree. The
 * adjustment subscribes to each indicator's enabled and position changes to recompute its state,
 * and unsubscribes on disposal. When a telephone flag is given, memory change indicators tied to a
 * preset are filtered down to those whose environment matches that flag.
 */
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingLogicCore.Indicators
{
  public class MultiIndicatorEnabledAdjustmentWithIndeterminateState : FittingAdjustment 
  {
    private readonly IEnvironmentsFeature _environmentsFeature;
    private readonly IList<IIndicator> _indicators;
    private readonly bool? _isTelephoneRelated;

    /// <summary>
    /// The three labels map to positions 0, 1 and 2. Enabled is set here from every indicator in
    /// the list, while the initial position comes from the relevant ones only.
    /// </summary>
    public MultiIndicatorEnabledAdjustmentWithIndeterminateState(IList<IIndicator> indicators, IEnvironmentsFeature environmentsFeature, bool? isTelephoneRelated) : base(new[] { "Adjustment_Common_Off", "Adjustment_Common_On", "Indeterminate" }, true)
    {
      _indicators = indicators;
      _environmentsFeature = environmentsFeature;
      _isTelephoneRelated = isTelephoneRelated;
      Enabled = _indicators.Any(x => x.Enabled.Enabled);
      base.Position = GetCurrentPosition();

      foreach (var indicator in _indicators)
      {
        SubscribeToEvents(indicator);
      }
    }

    protected override void Dispose(bool disposing)
    {
      foreach (var indicator in _indicators)
      {
        UnsubscribeFromEvents(indicator);
      }

      base.Dispose(disposing);
    }

    public override int Position
    {
      get => base.Position;
      set
      {
        // Position 2 is only derived from the indicators and is never set; writing it throws.
        if(value == 2)
        {
          throw new ArgumentException("This adjustment cannot be set to 2.  How is Inspire supposed to set the adjustments to an indeterminate state?");
        }

        // Only enabled relevant indicators are written. A value of 1 turns them on, and any other
        // value turns them off.
        foreach (var indicator in GetRelevantIndicators().Where(indicator => indicator.Enabled.Enabled))
        {
          indicator.Enabled.Position = value == 1;
        }

        base.Position = value;
      }
    }

    private void SubscribeToEvents(IIndicator indicator)
    {
      indicator.Enabled.EnabledChanged += IndicatorEnabledChanged;
      indicator.Enabled.PositionChanged += IndicatorPositionChanged;
    }
    private void UnsubscribeFromEvents(IIndicator indicator)
    {
      indicator.Enabled.EnabledChanged -= IndicatorEnabledChanged;
      indicator.Enabled.PositionChanged -= IndicatorPositionChanged;
    }

    private void IndicatorEnabledChanged(object sender, EventArgs e)
    {
      Enabled = GetRelevantIndicators().Any(x => x.Enabled.Enabled);
      base.Position = GetCurrentPosition();
    }

    private void IndicatorPositionChanged(object sender, EventArgs e)
    {
      base.Position = GetCurrentPosition();
    }

    private int GetCurrentPosition()
    {
      var enabledIndicators = GetRelevantIndicators().Where(indicator => indicator.Enabled.Enabled).ToList();

      // With no enabled relevant indicators, both checks pass on the empty list, so the result is
      // 0. Example: two enabled indicators, one on and one off, fail both checks and give 2.
      if (enabledIndicators.All(indicator => indicator.Enabled.Position == false))
      {
        return 0;
      }

      if (enabledIndicators.All(indicator => indicator.Enabled.Position))
      {
        return 1;
      }
      return 2;
    }

    private List<IIndicator> GetRelevantIndicators()
    {
      var indicatorList = new List<IIndicator>();

      foreach (var indicator in _indicators)
      {
        // An indicator is dropped only when a flag is given, it has a preset, it is a memory
        // change indicator and its preset's telephone status differs from the flag. With no flag,
        // every indicator is kept.
        if (_isTelephoneRelated.HasValue && indicator.PresetIndex.HasValue && 
            indicator.IndicatorType == IndicatorEvent.MemoryChange && 
            _isTelephoneRelated.Value != IsTelephoneRelated(indicator))
        {
          continue;
        }

        indicatorList.Add(indicator);
      }

      return indicatorList;
    }

    private bool IsTelephoneRelated(IIndicator indicator)
    {
      if (indicator.PresetIndex.HasValue)
      {
        // Looks up the preset by the indicator's index in the environments feature's presets.
        return _environmentsFeature.FeaturePresets[indicator.PresetIndex.Value].Environment.Position.IsTelephoneRelatedEnvironment;
      }

      return false;
    }
  }
}
