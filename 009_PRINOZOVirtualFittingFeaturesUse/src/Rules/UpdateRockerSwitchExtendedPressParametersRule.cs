/*
 * Writes the rocker switch's extended-press parameters from one gesture adjustment, choosing the
 * transmitter or the ordinary set of position keys from that adjustment's gesture. Each
 * non-deserializing Apply writes the up and down pair, and writes the hold up and hold down pair
 * only when hold support was declared. The release pair is then either copied from the stored
 * short-press values or computed from the adjustment. The constructor checks for the hold keys, so
 * a template without them fails at construction rather than inside Apply.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdateRockerSwitchExtendedPressParametersRule : UpdateUserControlParmetersRuleBase
  {
    private readonly IGestureAdjustment _extendedPressAdjustment;
    /// <summary>
    /// Set once in the constructor; it decides both the constructor's key check and whether Apply
    /// writes the hold pair.
    /// </summary>
    private readonly bool _supportsHoldParameters;

    public UpdateRockerSwitchExtendedPressParametersRule(
      IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
      IGestureAdjustment extendedPressAdjustment,
      IFittingConfigurationFeature fittingConfigurationFeature,
      bool supportsHoldParameters)
      : base(positionDataObjects, fittingConfigurationFeature)
    {
      _extendedPressAdjustment = extendedPressAdjustment.ThrowIfNull(nameof(extendedPressAdjustment));
      _supportsHoldParameters = supportsHoldParameters;

      if (_supportsHoldParameters)
      {
        // Only the non-transmitter hold keys are checked here.
        if (!positionDataObjects.ContainsKey(UserControlPositionDataKey.ExtendedPressHoldUp) ||
            !positionDataObjects.ContainsKey(UserControlPositionDataKey.ExtendedPressHoldDown))
        {
          throw new ArgumentException(
            "Device says it should support Push and Hold adjustments, but they are missing from the Melverex template.");
        }
      }
    }

    public override void Apply(bool isDeserializing)
    {
      if (isDeserializing)
      {
        return;
      }

      // True selects the Transmitter variant of every key below, for example
      // ShortPressUpTransmitter instead of ShortPressUp.
      var isTransmitterGesture = _extendedPressAdjustment.UserControlGesture.IsTransmitterSpecificGesture();

      UpdateParameter(GetExtendedPressUp(isTransmitterGesture), _extendedPressAdjustment);
      UpdateParameter(GetExtendedPressDown(isTransmitterGesture), _extendedPressAdjustment);

      if (_supportsHoldParameters)
      {
        UpdateParameter(GetExtendedPressHoldUp(isTransmitterGesture), _extendedPressAdjustment);
        UpdateParameter(GetExtendedPressHoldDown(isTransmitterGesture), _extendedPressAdjustment);
      }

      // if the extended press is disabled, copy the up/down parameters there as well
      if (_extendedPressAdjustment.Position == UserControlFunction.Disabled &&
          _positionDataObjects.TryGetValue(GetShortPressUp(isTransmitterGesture), out var shortPressUp) &&
          _positionDataObjects.TryGetValue(GetShortPressDown(isTransmitterGesture), out var shortPressDown))
      {
        _positionDataObjects[GetExtendedPressReleaseUp(isTransmitterGesture)].ParameterValue =
          shortPressUp.ParameterValue;
        _positionDataObjects[GetExtendedPressReleaseDown(isTransmitterGesture)].ParameterValue =
          shortPressDown.ParameterValue;
      }
      else
      {
        UpdateParameter(GetExtendedPressReleaseUp(isTransmitterGesture), _extendedPressAdjustment);
        UpdateParameter(GetExtendedPressReleaseDown(isTransmitterGesture), _extendedPressAdjustment);
      }
    }
  }
}
