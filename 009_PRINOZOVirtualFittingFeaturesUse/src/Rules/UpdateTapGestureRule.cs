/*
 * Sets a tap gesture adjustment from the parameter value stored for its position entry, by
 * matching that value against the entry's position map. The ear-to-ear part and the gesture itself
 * are each forced enabled while their position is assigned. The ear-to-ear part then gets its
 * earlier Enabled value back. The gesture's final Enabled value depends on whether it has an
 * enable adjustment and on the matched position.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdateTapGestureRule : UpdateGestureFromParameterRuleBase
  {
    private readonly IGestureAdjustment _gestureAdjustment;
    private readonly IUserControlPositionData _positionData;

    public UpdateTapGestureRule(IGestureAdjustment gestureAdjustment,
      IUserControlPositionData positionData,
      IFittingConfigurationFeature fittingConfigurationFeature,
      IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn)
      : base(fittingConfigurationFeature, functionsWhereE2EShouldBeForcedOn)
    {
      _gestureAdjustment = gestureAdjustment.ThrowIfNull(nameof(gestureAdjustment));
      _positionData = positionData.ThrowIfNull(nameof(positionData));
    }

    public override void Apply()
    {
      var paramValue = _positionData.ParameterValue;
      var adjustmentMatch = GetFirstMatchingPosition(_positionData.PositionMap, paramValue, out var matched);

      if (_gestureAdjustment.EarToEarAdjustment != null)
      {
        var originalEnabled = _gestureAdjustment.EarToEarAdjustment.Enabled;
        _gestureAdjustment.EarToEarAdjustment.Enabled = true;
        _gestureAdjustment.EarToEarAdjustment.Position = matched;
        _gestureAdjustment.EarToEarAdjustment.Enabled = originalEnabled;
      }

      var originalEnabledValue = _gestureAdjustment.Enabled;
      _gestureAdjustment.Enabled = true;
      _gestureAdjustment.Position = adjustmentMatch;

      // With an enable adjustment, the outcome depends on the match. A Disabled match switches the
      // enable adjustment off and leaves the gesture enabled. AccessoryStreamStartStop copies the
      // enable adjustment's position into Enabled, and any other match leaves the gesture enabled.
      // Without an enable adjustment, the earlier Enabled value is restored.
      if (_gestureAdjustment.EnableAdjustment != null)
      {
        if (adjustmentMatch == UserControlFunction.Disabled)
        {
          _gestureAdjustment.EnableAdjustment.Position = false;
        }
        else
        {
          if (adjustmentMatch == UserControlFunction.AccessoryStreamStartStop)
          {
            _gestureAdjustment.Enabled = _gestureAdjustment.EnableAdjustment.Position;
          }
        }
      }
      else
      {
        _gestureAdjustment.Enabled = originalEnabledValue;
      }
    }
  }
}
