using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Rule for the UserControlFeature 
    /// </summary>
    public static class CorrectBinaralGesturesRule
    {
        /// <summary>
        /// Applies the rule, changing the affected adjustments.
        /// </summary>
        /// <param name="thisFeature"> The feature, in which you want to apply this rule </param>
        /// <param name="otherSideFeature"> The other featue, which is relevant for this rule and not the feature the rule is applied to</param>
        /// <param name="functionsWhereE2EShouldBeForcedOn">The functions, which are relevant when E2E should be forced </param>
        public static void Apply( IUserControlsFeature thisFeature, IUserControlsFeature otherSideFeature, IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn)
        {
            // Only binaural composite directions are checked, and only gestures present on both
            // sides with differing positions.
            foreach (var gesture in thisFeature.Gestures.Values.Where(x => x.Position.IsBinauralCompositeDirection()))
            {
                if (otherSideFeature.Gestures.TryGetValue(gesture.UserControlGesture, out var other) && gesture.Position != other.Position)
                {
                    // If the other side no longer holds the same control kind, this side is turned
                    // into its sprinkler-decrease form.
                    if (gesture.Position.IsVolumeControl() && !other.Position.IsVolumeControl() ||
                        gesture.Position.IsTinnitusLevelControl() && !other.Position.IsTinnitusLevelControl() ||
                        gesture.Position.IsBalanceControl() && !other.Position.IsBalanceControl() ||
                        gesture.Position.IsAccessoryVolume() && !other.Position.IsAccessoryVolume())
                    {
                        gesture.Position = gesture.Position.ToSprinklerDecrease();
                    }
                }
            }

            foreach (var gesture in thisFeature.Gestures)
            {
                if (gesture.Value.Position.ShouldE2EBeForcedOn(functionsWhereE2EShouldBeForcedOn))
                {
                    // The value is set before Enabled is cleared, so E2E stays on and the user
                    // cannot switch it off.
                    gesture.Value.EarToEarAdjustment.SetPositionEvenIfDisabled(true);
                    gesture.Value.EarToEarAdjustment.Enabled = false;
                }                
            }
        }
    }
}
