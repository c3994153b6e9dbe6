/*
 * Writes the rocker switch's short-press up and down parameters from the gesture named at
 * construction, using the transmitter key family when that gesture is transmitter-specific. When
 * the matching extended-press gesture is present and set to Disabled, the same two values are
 * copied into the extended-press release up and down entries, so the release entries stay in step
 * with the short press.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdateRockerSwitchShortPressParametersRule : UpdateUserControlParmetersRuleBase
  {
    private readonly IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> _gestures;
    /// <summary>
    /// Chooses which entry of the gestures dictionary is used and, through
    /// IsTransmitterSpecificGesture, which key family is written.
    /// </summary>
    private readonly UserControlGesture _shortPressGesture;

    public UpdateRockerSwitchShortPressParametersRule(
      IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
      IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> gestures,
      UserControlGesture shortPressGesture,
      IFittingConfigurationFeature fittingConfigurationFeature
    )
      : base(positionDataObjects, fittingConfigurationFeature)
    {
      _gestures = gestures.ThrowIfNull(nameof(gestures));
      _shortPressGesture = shortPressGesture.ThrowIfNull(nameof(shortPressGesture));
    }

    public override void Apply(bool isDeserializing)
    {
      if (isDeserializing)
      {
        return;
      }

      var isTransmitterGesture = _shortPressGesture.IsTransmitterSpecificGesture();

      // The short-press gesture has to be in the dictionary; its extended-press counterpart is
      // looked up with TryGetValue and may be absent.
      var shortPress = _gestures[_shortPressGesture];

      var shortPressUpParamValue = UpdateParameter(GetShortPressUp(isTransmitterGesture), shortPress);
      var shortPressDownParamValue = UpdateParameter(GetShortPressDown(isTransmitterGesture), shortPress);

      // if the extended press is disabled, copy the up/down parameters there as well
      if (_gestures.TryGetValue(GetGestureExtendedPress(isTransmitterGesture),
            out IGestureAdjustment extendedPress)
          && extendedPress.Position == UserControlFunction.Disabled)
      {
        _positionDataObjects[GetExtendedPressReleaseUp(isTransmitterGesture)].ParameterValue =
          shortPressUpParamValue;
        _positionDataObjects[GetExtendedPressReleaseDown(isTransmitterGesture)].ParameterValue =
          shortPressDownParamValue;
      }
    }
  }
}
