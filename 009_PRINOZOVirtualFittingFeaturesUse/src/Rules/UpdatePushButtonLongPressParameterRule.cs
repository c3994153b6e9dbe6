/*
 * Writes a push button's long-press parameter from its gesture adjustment by passing the LongPress
 * position entry and the adjustment to the base class's UpdateParameter.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdatePushButtonLongPressParameterRule : UpdateUserControlParmetersRuleBase
  {
    private readonly IGestureAdjustment _longPressAdjustment;

    public UpdatePushButtonLongPressParameterRule(
      IGestureAdjustment longPressAdjustment,
      IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
      FittingConfiguration.IFittingConfigurationFeature fittingConfigurationFeature)
      : base(positionDataObjects, fittingConfigurationFeature)
    {
      _longPressAdjustment = longPressAdjustment ?? throw new ArgumentNullException(nameof(longPressAdjustment));
    }

    public override void Apply(bool isDeserializing)
    {
      // While deserializing, nothing is written, so the loaded parameter values stay as they are.
      if (isDeserializing)
      {
        return;
      }

      UpdateParameter(UserControlPositionDataKey.LongPress, _longPressAdjustment);
    }
  }
}
