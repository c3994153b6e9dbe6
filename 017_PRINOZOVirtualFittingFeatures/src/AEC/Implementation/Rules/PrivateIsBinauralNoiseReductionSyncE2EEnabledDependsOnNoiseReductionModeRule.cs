/*
 * Sets a boolean flag to true when any adjustment in a fixed set of noise reduction mode
 * adjustments is at AutoSwitching or BinauralNoiseReduction, and to false otherwise. Apply ignores
 * which adjustment changed and rereads the whole set on every call.
 */
using PRINOZO.Common.Extensions.System;

using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
  public class PrivateIsBinauralNoiseReductionSyncE2EEnabledDependsOnNoiseReductionModeRule : IAdjustmentPositionDependencyRule<NoiseReductionMode, bool>
  {
    private readonly IReadOnlyCollection<IReadOnlyAdjustment<NoiseReductionMode>> _noiseReductionModeAdjustments;

    public PrivateIsBinauralNoiseReductionSyncE2EEnabledDependsOnNoiseReductionModeRule(IReadOnlyCollection<IReadOnlyAdjustment<NoiseReductionMode>> noiseReductionModeAdjustments)
    {
      // Null or empty input is rejected, so at least one mode is always tested.
      this._noiseReductionModeAdjustments = noiseReductionModeAdjustments.ThrowIfNullOrEmpty(nameof(noiseReductionModeAdjustments));
    }
    
    public void Apply(IReadOnlyAdjustment<NoiseReductionMode> changingAdjustment, PositionChangedEventArgs<NoiseReductionMode> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
    {
      affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
      
      // Example: modes Off and AutoSwitching give true; Off and MonauralNoiseReduction give false.
      bool e2eEnabled = _noiseReductionModeAdjustments.Any(x => x.Position == NoiseReductionMode.AutoSwitching || x.Position == NoiseReductionMode.BinauralNoiseReduction);
      
      //set value even if the binaural noise reduction is disabled since setting NoiseReductionMode WILL disable it.
      affectedAdjustment.SetPositionEvenIfDisabled(e2eEnabled);
    }
  }
}
