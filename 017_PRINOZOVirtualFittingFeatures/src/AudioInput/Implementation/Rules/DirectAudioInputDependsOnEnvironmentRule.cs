/*
 * Turns the direct audio input mode adjustment on or off to follow the environment position. It
 * changes only the Enabled flag and never the mode value itself. One shared instance is exposed
 * through Common.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation.Rules
{
    public class DirectAudioInputDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, DirectAudioInputMode>
    {
        private static DirectAudioInputDependsOnEnvironmentRule _common;
        /// <summary>
        /// Created on first access and reused afterwards. The private constructor means every
        /// caller shares this one instance.
        /// </summary>
        public static DirectAudioInputDependsOnEnvironmentRule Common => ThreadSafe.LazyInit(ref _common, () => new DirectAudioInputDependsOnEnvironmentRule()); 

        private DirectAudioInputDependsOnEnvironmentRule()
        {
        }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<DirectAudioInputMode> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var environment = changingAdjustment.Position;
            // Enabled only when the environment is none of the four excluded kinds. For example, a
            // telecoil environment or Disabled turns the adjustment off, while an ordinary
            // non-streaming, non-phone environment turns it on.
            var isEnabled = !environment.IsTelephoneRelatedEnvironment &&
                            !environment.IsTelecoilEnvironment &&
                            !environment.IsReceiveStreaming &&
                            environment != EnvironmentName.Disabled;

            affectedAdjustment.Enabled = isEnabled;
        }
    }
}
