/*
 * Disables an integer adjustment when the environment it depends on is a telecoil environment or
 * receives streaming from a non-acoustic source, first resetting it to its default value. In any
 * other environment it re-enables the adjustment. One shared instance is exposed through Common
 * and the constructor is private.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
  public class DisableForTelecoilEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, int>
  {
    #region Static Members

    private static DisableForTelecoilEnvironmentRule _common;
    /// <summary>
    /// Created on first access through ThreadSafe.LazyInit and cached in _common, so later calls
    /// return that same instance.
    /// </summary>
    public static DisableForTelecoilEnvironmentRule Common => ThreadSafe.LazyInit(ref _common, () => new DisableForTelecoilEnvironmentRule());

    #endregion
    
    
    #region Private Constructors

    private DisableForTelecoilEnvironmentRule()
    {
    }

    #endregion

    #region IPositionDependencyRule Members

    public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<int> affectedAdjustment)
    {
      changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
      affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

      var environment = changingAdjustment.Position;

      if (environment.IsTelecoilEnvironment || environment.IsReceiveStreamingFromNonAcoustic)
      {
        // Reset to 0, the default for int, before disabling, so the adjustment sits at 0 while it
        // is unavailable.
        affectedAdjustment.SetPositionEvenIfDisabled(default);
        affectedAdjustment.Enabled = false;
      }
      else
      {
        // The earlier position is not restored here; after a telecoil period the adjustment comes
        // back enabled at 0.
        affectedAdjustment.Enabled = true;
      }
    }

    #endregion
  }
}
