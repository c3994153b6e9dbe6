/*
 * Enables an integer adjustment in every environment except Disabled and Music. In those two
 * environments it disables the adjustment, resetting it to its default value first. A single
 * lazily created instance is shared through Common, and the constructor is private.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

using PRINOZO.Common.Extensions.System;

// ReSharper disable once CheckNamespace
namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
  public class MusicAdaptationStrengthDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, int>
  {
    #region Static Members

    private static MusicAdaptationStrengthDependsOnEnvironmentRule _common;
    public static MusicAdaptationStrengthDependsOnEnvironmentRule Common => ThreadSafe.LazyInit(ref _common, () => new MusicAdaptationStrengthDependsOnEnvironmentRule());

    #endregion


    #region Private Constructors

    private MusicAdaptationStrengthDependsOnEnvironmentRule()
    {
    }
    #endregion

    #region IPositionDependencyRule Members

    public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<int> affectedAdjustment)
    {
      // NOTE: Instance available via Common so that constructor can be private and a singleton be forced

      changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
      affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
      Framework.Adjustments.IAdjustment<int> adjustment = affectedAdjustment;

      var environment = changingAdjustment.Position;
      // Example: Music or Disabled gives isEnabled false; any other environment, such as Telecoil,
      // gives true.
      bool isEnabled = !environment.IsAnyOf(EnvironmentName.Disabled, EnvironmentName.Music);

      // The reset to 0 happens only on a change from enabled to disabled. If the adjustment was
      // already disabled, its position is left alone.
      if (!isEnabled && adjustment.Enabled)
        adjustment.SetPositionEvenIfDisabled(default);

      // Enabled is written on every call, and re-enabling does not restore the position held
      // before the reset.
      adjustment.Enabled = isEnabled;
    }

    #endregion
  }
}
