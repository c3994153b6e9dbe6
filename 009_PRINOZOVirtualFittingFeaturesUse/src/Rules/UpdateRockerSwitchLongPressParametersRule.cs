/*
 * Writes the rocker switch's long-press up and long-press down parameters. Both come from the same
 * long-press gesture adjustment, and each is derived against its own position map.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdateRockerSwitchLongPressParametersRule : UpdateUserControlParmetersRuleBase
  {
    private readonly IGestureAdjustment _longPressAdjustment;

    public UpdateRockerSwitchLongPressParametersRule(
      IGestureAdjustment longPressAdjustment,
      IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
      IFittingConfigurationFeature fittingConfigurationFeature
    )
      : base(positionDataObjects, fittingConfigurationFeature)
    {
      _longPressAdjustment = longPressAdjustment.ThrowIfNull(nameof(longPressAdjustment));
    }

    public override void Apply(bool isDeserializing)
    {
      // Skipped while deserializing, so loaded parameter values are not overwritten.
      if (isDeserializing)
      {
        return;
      }

      // These keys have no transmitter variant here, and both entries are read with the indexer,
      // so both have to exist in the dictionary.
      UpdateParameter(UserControlPositionDataKey.LongPressUp, _longPressAdjustment);
      UpdateParameter(UserControlPositionDataKey.LongPressDown, _longPressAdjustment);
    }
  }
}
