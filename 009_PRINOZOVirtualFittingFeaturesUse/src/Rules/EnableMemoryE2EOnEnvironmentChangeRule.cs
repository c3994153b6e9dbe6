using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Switches E2E off for a memory change gesture when there is no other side and the aid is not paired.
    /// </summary>
    public class EnableMemoryE2EOnEnvironmentChangeRule
    {
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Creates the rule <see cref="EnableMemoryE2EOnEnvironmentChangeRule"/>
        /// </summary>
        public EnableMemoryE2EOnEnvironmentChangeRule(IFittingConfigurationFeature fittingConfigurationFeature)
        {
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull("fittingConfigurationFeature");
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        /// <param name="gesture">The gesture</param>
        /// <param name="otherSideUserControlsFeature">The other user controls feature</param>
        public void Apply(IGestureAdjustment gesture, IUserControlsFeature otherSideUserControlsFeature)
        {
            // Only memory change gestures are handled; others keep their E2E setting.
            if (!gesture.Position.IsMemoryChange())
                return;

            // An existing other side or a paired aid leaves E2E untouched; the rule only ever
            // switches it off.
            if (otherSideUserControlsFeature != null || _fittingConfigurationFeature.WirelessConfiguration.IsAidPaired())
                return;

            // Set even if the E2E adjustment is disabled, since no other ear can take the change.
            gesture.EarToEarAdjustment.SetPositionEvenIfDisabled(false);
        }
    }
}
