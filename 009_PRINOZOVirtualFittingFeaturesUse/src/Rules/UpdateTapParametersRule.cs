/*
 * Writes a tap gesture adjustment into its tap parameter, choosing the TapTransmitter entry for
 * transmitter-specific gestures and the Tap entry for all others. The value is computed by the
 * base class's GetParameterValue.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdateTapParametersRule : UpdateUserControlParmetersRuleBase
  {
    private readonly IGestureAdjustment _gestureAdjustment;

    public UpdateTapParametersRule(
      IGestureAdjustment gestureAdjustment,
      IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
      IFittingConfigurationFeature fittingConfigurationFeature)
      : base(positionDataObjects, fittingConfigurationFeature)
    {
      _gestureAdjustment = gestureAdjustment.ThrowIfNull(nameof(gestureAdjustment));
    }

    public override void Apply(bool isDeserializing)
    {
      // While deserializing, the loaded value is kept rather than replaced by one derived from the
      // adjustment.
      if (isDeserializing)
      {
        return;
      }

      if (_gestureAdjustment.UserControlGesture.IsTransmitterSpecificGesture())
      {
        UpdateParameter(UserControlPositionDataKey.TapTransmitter, _gestureAdjustment);
      }
      else
      {
        UpdateParameter(UserControlPositionDataKey.Tap, _gestureAdjustment);
      }
    }
  }
}
