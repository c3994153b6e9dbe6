/*
 * Keeps the CROS/BiCROS mode in line with the active environment. In environments listed as not
 * supporting CROS, it forces HearingAidOnly and disables the adjustment; otherwise it re-enables
 * it. Apply delegates to the public static check, which can also be called directly.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.CROS.Implementation.Rules
{
    public class CrosBiCrosModeDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, CrosBiCrosMode>
    {
        /// <summary>
        /// One shared stateless instance is created lazily on first access through
        /// ThreadSafe.LazyInit.
        /// </summary>
        public static CrosBiCrosModeDependsOnEnvironmentRule Common
            => ThreadSafe.LazyInit(ref _common, () => new CrosBiCrosModeDependsOnEnvironmentRule());

        private static CrosBiCrosModeDependsOnEnvironmentRule _common;

        private static readonly ISet<EnvironmentName> _environmentsThatDoNoSupportCros =
            new HashSet<EnvironmentName>
            {
                EnvironmentName.Telephone,
                EnvironmentName.AutomaticTelephone,
                EnvironmentName.Telecoil,
                EnvironmentName.AutomaticTelecoil,
                EnvironmentName.Streaming,
                EnvironmentName.TelecoilLoop,
                EnvironmentName.Mute,
                EnvironmentName.Disabled
            };

        public void Apply(
            IReadOnlyAdjustment<EnvironmentName> changingAdjustment,
            PositionChangedEventArgs<EnvironmentName> positionChangeInfo,
            IAdjustment<CrosBiCrosMode> affectedAdjustment)
        {
            DisableAdjustmentIfCrosModeChangeNotSupported(changingAdjustment, affectedAdjustment);
        }

        public static void DisableAdjustmentIfCrosModeChangeNotSupported(
            IReadOnlyAdjustment<EnvironmentName> environmentAdjustment,
            IAdjustment<CrosBiCrosMode> crosBiCrosModeAdjustment)
        {
            // The position is set through the disabled-safe call before disabling, so it still
            // works if an earlier unsupported environment already disabled the adjustment.
            // Example: switching to Telecoil gives HearingAidOnly with Enabled false.
            if (_environmentsThatDoNoSupportCros.Contains(environmentAdjustment.Position))
            {
                crosBiCrosModeAdjustment.SetPositionEvenIfDisabled(CrosBiCrosMode.HearingAidOnly);
                crosBiCrosModeAdjustment.Enabled = false;
                return;
            }

            // Re-enabling leaves the position unchanged, so a HearingAidOnly value set earlier
            // remains until something else changes it.
            crosBiCrosModeAdjustment.Enabled = true;
        }
    }
}
