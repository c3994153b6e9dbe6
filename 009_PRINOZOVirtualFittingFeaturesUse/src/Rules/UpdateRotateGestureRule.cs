/*
 * Sets a rotate gesture adjustment from the parameter value stored for two rotate position
 * entries, the reverse of writing parameters from an adjustment. The first entry's value is
 * matched against both position maps. The first map's match wins unless it is Disabled, in which
 * case the second map's match is used. The ear-to-ear result is taken from the same map as the
 * chosen match.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdateRotateGestureRule : UpdateGestureFromParameterRuleBase
  {
    private readonly IGestureAdjustment _gestureAdjustment;
    private readonly IUserControlPositionData _positionData1;
    private readonly IUserControlPositionData _positionData2;

    public UpdateRotateGestureRule(IGestureAdjustment gestureAdjustment,
      IUserControlPositionData positionData1,
      IUserControlPositionData positionData2,
      IFittingConfigurationFeature fittingConfigurationFeature,
      IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn)
      : base(fittingConfigurationFeature, functionsWhereE2EShouldBeForcedOn)
    {
      _gestureAdjustment = gestureAdjustment.ThrowIfNull(nameof(gestureAdjustment));
      _positionData1 = positionData1.ThrowIfNull(nameof(positionData1));
      _positionData2 = positionData2.ThrowIfNull(nameof(positionData2));
    }

    public override void Apply()
    {
      var paramValue = _positionData1.ParameterValue; // should be the same on both
      var adjustmentMatch1 = GetFirstMatchingPosition(_positionData1.PositionMap, paramValue, out var matched1);
      var adjustmentMatch2 = GetFirstMatchingPosition(_positionData2.PositionMap, paramValue, out var matched2);

      // Example: if the value matches Disabled in the first map and VolumeUpDown in the second,
      // match becomes VolumeUpDown and e2eMatch comes from the second map.
      var match = adjustmentMatch1 == UserControlFunction.Disabled ? adjustmentMatch2 : adjustmentMatch1;
      var e2eMatch = adjustmentMatch1 == UserControlFunction.Disabled ? matched2 : matched1;

      if (_gestureAdjustment.EarToEarAdjustment != null)
      {
        var originalEnabled = _gestureAdjustment.Enabled;
        // Ear-to-ear Enabled is forced true while its position is assigned, then set to the
        // gesture's own Enabled value captured beforehand.
        _gestureAdjustment.EarToEarAdjustment.Enabled = true;
        _gestureAdjustment.EarToEarAdjustment.Position = e2eMatch;
        _gestureAdjustment.EarToEarAdjustment.Enabled = originalEnabled;
      }

      _gestureAdjustment.Position = match;
    }
  }
}
