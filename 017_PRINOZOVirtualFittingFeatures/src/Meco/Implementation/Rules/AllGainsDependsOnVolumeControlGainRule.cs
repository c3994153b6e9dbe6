using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.PresetLinking;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
  /// <summary>
  /// Moves the all-gains adjustment opposite to a volume control change, converting the step
  /// difference into all-gains positions.
  /// </summary>
  public class AllGainsDependsOnVolumeControlGainRule : IAdjustmentPositionDependencyRule<int, int>
  {
    private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
    private readonly IPresetLinkingSuppression _presetLinkingSuppression;

    public AllGainsDependsOnVolumeControlGainRule(IFittingConfigurationFeature fittingConfigurationFeature, IPresetLinkingSuppression presetLinkingSuppression)
    {
      _fittingConfigurationFeature = fittingConfigurationFeature;
      _presetLinkingSuppression = presetLinkingSuppression;
    }

    /// <summary>
    /// Applies the dependency rule to the affected adjustment.
    /// </summary>
    /// <param name="changingAdjustment">The adjustment that has changed</param>
    /// <param name="positionChangeInfo">The position change event arguments</param>
    /// <param name="affectedAdjustment">The adjustment to alter using the dependency rule</param>
    public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
    {
      // In test mode the rule does nothing.
      if (!_fittingConfigurationFeature.IsInTestMode())
      {
        // Preset linking is suppressed while the position is set. A null suppression source simply
        // disables this.
        using (_presetLinkingSuppression?.BeginPresetLinkingSuppressionTransaction(true, true))
        {
          affectedAdjustment.ThrowIfNull("affectedAdjustment");
          positionChangeInfo.ThrowIfNull("positionChangeInfo");
          var allGainsAdjustment = affectedAdjustment;
          var currentPosition = allGainsAdjustment.Position;
          // Old minus new, so raising volume lowers all-gains.
          var positionChange = positionChangeInfo.OldPosition - positionChangeInfo.NewPosition;
          var dBPerFastCompressorGainPosition = GetDBPerAllGainsPosition(allGainsAdjustment);
          // The quotient truncates toward zero. For example, a change of 5 with 2 dB per
          // position moves 2 positions, and a change of 1 with 0.5 dB per position moves 2
          // positions. A zero step is not supported.
          var positionResult = (int)(positionChange / dBPerFastCompressorGainPosition);

          var newPosition = currentPosition + positionResult;
          var positions =  allGainsAdjustment.PositionMap.OrderedPositions;
          var minPosition = positions.First();
          var maxPosition = positions.Last();
          // The result is clamped to the map's first and last ordered positions.
          if (newPosition < minPosition)
          {
            newPosition = minPosition;
          }
          else if (newPosition > maxPosition)
          {
            newPosition = maxPosition;
          }
          allGainsAdjustment.Position = newPosition;
        }
      }
    }

    /// <summary>
    /// Gets the db per all gains position.
    /// </summary>
    /// <param name="allGainsAdjustment">All gains adjustment.</param>
    /// <returns>The number of dB per all gains position.</returns>
    private static double GetDBPerAllGainsPosition(IAdjustment<int> allGainsAdjustment)
    {
      // The step is the difference between the first parameter values of the first two position
      // items. The map therefore needs at least two items with double values.
      var positionOne = (double)(allGainsAdjustment.PositionMap.OrderedPositionItems[0] as IReadOnlyPositionItem).ParameterValues.First();
      var positionTwo = (double)(allGainsAdjustment.PositionMap.OrderedPositionItems[1] as IReadOnlyPositionItem).ParameterValues.First();
      return positionTwo - positionOne;
    }
  }
}
