/*
 * Drives several indicators as one stimulus adjustment. The first indicator acts as the base
 * adjustment, and every position change is copied to all of them. It also keeps a separate
 * per-indicator adjustment list, which is rebuilt whenever the base recomputes its positions.
 */
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Framework.Components;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingLogicCore.Indicators
{
  public class MultiIndicatorStimulusAdjustment : IndicatorStimulusAdjustment
  {

    private IList<IIndicator> _indicators { get; }

    public IList<IndicatorStimulusAdjustment> IndicatorAdjustmentList { get; private set; }

    /// <summary>
    /// indicators must hold at least one entry, since First() throws on an empty list.
    /// </summary>
    public MultiIndicatorStimulusAdjustment(IList<IIndicator> indicators , IIndicatorsFeature indicatorsFeature, IEnvironmentsFeaturePreset environmentsPreset, bool supportsParisIndicators, bool supportsTinnitus) : base(indicators.First(), indicatorsFeature, environmentsPreset, supportsParisIndicators, supportsTinnitus)
    {
      _indicators = indicators;
      IndicatorAdjustmentList = new List<IndicatorStimulusAdjustment>();
      indicators.ForEach(indicator => { IndicatorAdjustmentList.Add(new IndicatorStimulusAdjustment(indicator, indicatorsFeature, environmentsPreset, supportsParisIndicators, supportsTinnitus)); });

    }

    protected override void UpdatePositions()
    {
      // _indicators stays null until this constructor's body runs, so a call that arrives before
      // then skips the rebuild and runs only the base logic.
      if (_indicators != null)
      {
        IndicatorAdjustmentList = new List<IndicatorStimulusAdjustment>();
        foreach (var indicor in _indicators)
        {
          IndicatorAdjustmentList.Add(new IndicatorStimulusAdjustment(indicor, _indicatorsFeature, _environmentsPreset, _supportsParisIndicators, _supportsTinnitus));
        }
      }
      base.UpdatePositions();
    }

    protected override void UpdateCurrentPosition()
    {
      int position = GetPosition(Indicator);

      // A negative lookup result is clamped to zero, so -1 becomes 0.
      position = position < 0 ? 0 : position;

      // The indicators and the base position are written only when the clamped value differs from
      // the current one.
      if (Position != position)
      {
        foreach (var indicator in _indicators)
        {
          UpdateIndicator(indicator, position);
        }

        base.Position = position;
      }
    }

    /// <summary>
    /// Every indicator is set to the same value before the base position is stored. Writing the
    /// base indicator can rebuild the list, so the value is then looked up again in the new list.
    /// </summary>
    public override int Position
    {
      get => base.Position;
      set
      {
        // The lists are compared by reference, so only a replaced positions list, not changed
        // contents, triggers the second lookup.
        var positionsBeforeUpdate = StimulusPositions;
        UpdateIndicator(Indicator, value);
        if (!ReferenceEquals(positionsBeforeUpdate, StimulusPositions))
        {
          value = GetPosition(Indicator);
        }

        foreach (var indicator in _indicators)
        {
          UpdateIndicator(indicator, value);
        }
        base.Position = value;
      }
    }
    }
}
