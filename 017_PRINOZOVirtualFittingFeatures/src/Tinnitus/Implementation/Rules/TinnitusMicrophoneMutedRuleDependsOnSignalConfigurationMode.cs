/*
 * Derives the microphone-muted flag from the signal configuration mode. It acts only while the
 * muted adjustment is enabled. Once this rule forces and disables it, later calls leave it alone
 * until it is enabled by other code.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.AudioInput;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    /// <summary>
    /// This rule affects the tools tinnitus microphone muted position map and is dependent on the signal configuration mode adjustment in the tinnitus feature
    /// </summary>
    public class TinnitusMicrophoneMutedRuleDependsOnSignalConfigurationMode : IAdjustmentPositionDependencyRule<SignalConfigurationMode, bool>
    {
        private static TinnitusMicrophoneMutedRuleDependsOnSignalConfigurationMode _common;
        public static TinnitusMicrophoneMutedRuleDependsOnSignalConfigurationMode Common
        {
            get { return ThreadSafe.LazyInit(ref _common, () => new TinnitusMicrophoneMutedRuleDependsOnSignalConfigurationMode()); }
        }

        /// <summary>
        /// The private constructor leaves Common as the only way to obtain an instance.
        /// </summary>
        private TinnitusMicrophoneMutedRuleDependsOnSignalConfigurationMode()
        {

        }

        public void Apply(IReadOnlyAdjustment<SignalConfigurationMode> changingAdjustment, PositionChangedEventArgs<SignalConfigurationMode> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            IReadOnlyAdjustment<SignalConfigurationMode> changing = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            IAdjustment<bool> affected = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (affected.Enabled)
            {
                // A muted-and-disabled memory or an active coil forces the flag to false (not
                // muted) and disables it.
                if (changing.Position == SignalConfigurationMode.MuteAndDisabledMemory ||
                    changing.Position.CoilEnabled)
                {
                    affected.ForcePositionAndDisable(false);
                }
                else
                {
                    // Otherwise the flag is muted exactly when the mode has the microphone off.
                    // For example, MicEnabled true gives false.
                    affected.Position = !changing.Position.MicEnabled;
                }
            }
        }
    }
}
