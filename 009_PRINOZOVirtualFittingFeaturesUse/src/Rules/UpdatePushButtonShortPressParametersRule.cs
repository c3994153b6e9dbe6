/*
 * Writes the push button's short-press parameter from the short-press gesture adjustment. When an
 * extended-press gesture exists and is set to Disabled, the same value is also copied into the
 * extended-press release entry, so both entries hold one parameter value.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdatePushButtonShortPressParametersRule : UpdateUserControlParmetersRuleBase
  {
    private readonly IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> _gestures;

    public UpdatePushButtonShortPressParametersRule(
      IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
      IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> gestures,
      IFittingConfigurationFeature fittingConfigurationFeature)
      : base(positionDataObjects, fittingConfigurationFeature)
    {
      _gestures = gestures.ThrowIfNull(nameof(gestures));
    }

    public override void Apply(bool isDeserializing)
    {
      if (isDeserializing)
      {
        return;
      }

      // This lookup uses the indexer, so the gestures dictionary has to contain a short-press
      // entry; the extended press below is looked up with TryGetValue and may be absent.
      var shortPress = _gestures[UserControlGesture.GestureShortPress];

      var shortPressParamValue = UpdateParameter(UserControlPositionDataKey.ShortPress, shortPress);

      // if the extended press is disabled, copy the short press parameter there as well
      if (_gestures.TryGetValue(UserControlGesture.GestureExtendedPress, out IGestureAdjustment extendedPress)
          && extendedPress.Position == UserControlFunction.Disabled)
      {
        // Reuses the value just computed for the short press instead of deriving one from the
        // extended press's own, disabled, adjustment.
        _positionDataObjects[UserControlPositionDataKey.ExtendedPressRelease].ParameterValue = shortPressParamValue;
      }
    }
  }
}
