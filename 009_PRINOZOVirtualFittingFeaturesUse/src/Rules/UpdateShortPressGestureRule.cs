/*
 * Sets the short-press gesture adjustment from the short-press parameter value stored in the
 * device data, by finding the first position whose map entry matches that value. Suppose the match
 * is a binaural composite volume or tinnitus direction, and the extended press decodes to a
 * different composite direction of the same family. The match is then rewritten into a single-ear
 * up/down direction that depends on the side. Next the chosen position is enabled in the gesture's
 * position map, and the ear-to-ear part is set from the short-press match result. The gesture
 * position is assigned last.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdateShortPressGestureRule : UpdateGestureFromParameterRuleBase
  {
    private readonly IGestureAdjustment _gestureAdjustment;
    private readonly IUserControlPositionData _shortPressPositionData;
    private readonly IUserControlPositionData _extendedPressPositionData;

    public UpdateShortPressGestureRule(IGestureAdjustment gestureAdjustment,
      IUserControlPositionData shortPressPositionData,
      IUserControlPositionData extendedPressPositionData,
      IFittingConfigurationFeature fittingConfigurationFeature,
      IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn)
      : base(fittingConfigurationFeature, functionsWhereE2EShouldBeForcedOn)
    {
      _gestureAdjustment = gestureAdjustment.ThrowIfNull(nameof(gestureAdjustment));
      _shortPressPositionData = shortPressPositionData.ThrowIfNull(nameof(shortPressPositionData));
      // Not null-checked, unlike the other inputs; a null value skips the composite-direction
      // conversion below.
      _extendedPressPositionData = extendedPressPositionData;
    }

    public override void Apply()
    {
      var paramValue = _shortPressPositionData.ParameterValue;
      var shortPressAdjustmentMatch =
        GetFirstMatchingPosition(_shortPressPositionData.PositionMap, paramValue, out var matched);

      // if our match is one of our new Binaural Composite VolumeControls, we need to check to see
      // if the extended press has a cooparating position like VolumeLeftRaiseRightLower and
      // VolumeRightRaiseLeftLower and if so, then update this match to match that side.
      if (shortPressAdjustmentMatch.IsBinauralCompositeVolumeControlDirection() ||
          shortPressAdjustmentMatch.IsBinauralCompositeTinnitusLevelControlDirection())
      {
        if (_extendedPressPositionData != null)
        {
          var extendedPressParamValue = _extendedPressPositionData.ParameterValue;

          var extendedPressAdjustmentMatch =
            GetFirstMatchingPosition(_extendedPressPositionData.PositionMap, extendedPressParamValue,
              out _);

          // Requires the two matches to differ and to come from the same family, volume with
          // volume or tinnitus with tinnitus. A composite volume short press paired with a
          // composite tinnitus extended press is left unchanged.
          if (shortPressAdjustmentMatch != extendedPressAdjustmentMatch &&
              (shortPressAdjustmentMatch.IsCompositeVolumeControlDirection() &&
               extendedPressAdjustmentMatch.IsCompositeVolumeControlDirection() ||
               shortPressAdjustmentMatch.IsCompositeTinnitusLevelControlDirection() &&
               extendedPressAdjustmentMatch.IsCompositeTinnitusLevelControlDirection()))
          {
            // Example: a short press of VolumeRightRaiseLeftLower paired with an extended press of
            // VolumeLeftRaiseRightLower becomes VolumeDownUp on the left side and VolumeUpDown
            // otherwise. The LeftRaiseRightLower variants map the opposite way, and the accessory
            // volume and tinnitus branches follow the same pattern.
            if (shortPressAdjustmentMatch == UserControlFunction.VolumeRightRaiseLeftLower)
            {
              shortPressAdjustmentMatch = Side == Common.ComponentFramework.Data.Side.Left
                ? UserControlFunction.VolumeDownUp
                : UserControlFunction.VolumeUpDown;
            }
            else if (shortPressAdjustmentMatch == UserControlFunction.VolumeLeftRaiseRightLower)
            {
              shortPressAdjustmentMatch = Side == Common.ComponentFramework.Data.Side.Left
                ? UserControlFunction.VolumeUpDown
                : UserControlFunction.VolumeDownUp;
            }
            else if (shortPressAdjustmentMatch == UserControlFunction.AccessoryVolumeRightRaiseLeftLower)
            {
              shortPressAdjustmentMatch = Side == Common.ComponentFramework.Data.Side.Left
                ? UserControlFunction.AccessoryVolumeDownUp
                : UserControlFunction.AccessoryVolumeUpDown;
            }
            else if (shortPressAdjustmentMatch == UserControlFunction.AccessoryVolumeLeftRaiseRightLower)
            {
              shortPressAdjustmentMatch = Side == Common.ComponentFramework.Data.Side.Left
                ? UserControlFunction.AccessoryVolumeUpDown
                : UserControlFunction.AccessoryVolumeDownUp;
            }
            else if (shortPressAdjustmentMatch == UserControlFunction.TinnitusRightRaiseLeftLower)
            {
              shortPressAdjustmentMatch = Side == Common.ComponentFramework.Data.Side.Left
                ? UserControlFunction.TinnitusDownUp
                : UserControlFunction.TinnitusUpDown;
            }
            else if (shortPressAdjustmentMatch == UserControlFunction.TinnitusLeftRaiseRightLower)
            {
              shortPressAdjustmentMatch = Side == Common.ComponentFramework.Data.Side.Left
                ? UserControlFunction.TinnitusUpDown
                : UserControlFunction.TinnitusDownUp;
            }
          }
        }
      }

      // The matched position is enabled in the gesture's own map before the gesture position is
      // set to it.
      _gestureAdjustment.PositionMap[shortPressAdjustmentMatch].Enabled = true;

      if (_gestureAdjustment.EarToEarAdjustment != null)
      {
        var originalEnabled = _gestureAdjustment.Enabled;
        _gestureAdjustment.EarToEarAdjustment.Enabled = true;
        // Uses the ear-to-ear result of the short-press match even when the position was rewritten
        // above. Ear-to-ear Enabled is forced true for the assignment and then set to the
        // gesture's own Enabled value read beforehand.
        _gestureAdjustment.EarToEarAdjustment.Position = matched;
        _gestureAdjustment.EarToEarAdjustment.Enabled = originalEnabled;
      }

      _gestureAdjustment.Position = shortPressAdjustmentMatch;
    }
  }
}
