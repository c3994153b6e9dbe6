/*
 * Writes a rotate gesture adjustment into the Rotate1 and Rotate2 parameters. Each value is
 * derived by GetParameterValue from that entry's own position map, so the two maps may give
 * different values for the same position.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdateRotateParametersRule : UpdateUserControlParmetersRuleBase
  {
    private readonly IGestureAdjustment _gestureAdjustment;

    public UpdateRotateParametersRule(
      IGestureAdjustment gestureAdjustment,
      IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
      IFittingConfigurationFeature fittingConfigurationFeature
    )
      : base(positionDataObjects, fittingConfigurationFeature)
    {
      _gestureAdjustment = gestureAdjustment.ThrowIfNull(nameof(gestureAdjustment));
    }

    public override void Apply(bool isDeserializing)
    {
      if (isDeserializing)
      {
        return;
      }

      // Both keys are read with the indexer, so both entries have to exist. No forceE2E flag is
      // passed, so its default of false applies.
      var rotate1 = _positionDataObjects[UserControlPositionDataKey.Rotate1];
      var rotate2 = _positionDataObjects[UserControlPositionDataKey.Rotate2];

      rotate1.ParameterValue = GetParameterValue(rotate1.PositionMap, _gestureAdjustment);
      rotate2.ParameterValue = GetParameterValue(rotate2.PositionMap, _gestureAdjustment);
    }
  }
}
