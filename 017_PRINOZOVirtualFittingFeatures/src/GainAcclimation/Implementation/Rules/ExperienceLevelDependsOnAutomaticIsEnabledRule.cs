/*
 * Dependency rule that ties the experience level adjustment to the automatic-acclimation enabled
 * flag. A single shared instance is created lazily through Common.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation.Rules
{
    /// <summary>
    /// Rule that specifies that <see cref="GainExperience"/> is <see cref="GainExperience.Experienced"/>
    /// and disabled if the auto acclimation is enabled, and enabled otherwise.
    /// </summary>
    public class ExperienceLevelDependsOnAutomaticIsEnabledRule : IAdjustmentPositionDependencyRule<bool, GainExperience>
    {
        private readonly GainExperience _defaultExperienceLevel = GainExperience.Experienced;
        private static ExperienceLevelDependsOnAutomaticIsEnabledRule _common;

        /// <summary>
        /// Common instance of this rule.
        /// </summary>
        public static ExperienceLevelDependsOnAutomaticIsEnabledRule Common => ThreadSafe.LazyInit(ref _common, () => new ExperienceLevelDependsOnAutomaticIsEnabledRule());

        /// <inheritdoc cref="IAdjustmentPositionDependencyRule{T,T}"/>
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<GainExperience> affectedAdjustment)
        {
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));

            IAdjustment<GainExperience> experienceAdjustment = affectedAdjustment;

            // Turning automatic on first forces the position to Experienced and then disables the
            // adjustment, so the position is written while Enabled has not yet been cleared.
            if (changingAdjustment.Position)
            {
                experienceAdjustment.Position = _defaultExperienceLevel;
                experienceAdjustment.Enabled = false;
            }
            else
            {
                // Turning automatic off only re-enables the adjustment. The position keeps
                // whatever value it holds, such as the Experienced set earlier, until something
                // else changes it.
                experienceAdjustment.Enabled = true;
            }
        }
    }
}
