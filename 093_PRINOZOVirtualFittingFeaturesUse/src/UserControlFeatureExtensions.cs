/*
 * Read-only queries over a user controls feature's Gestures dictionary and its
 * OtherSideE2EFunctionEnableAdjustments map. Lookups by an exact UserControlFunction use the first
 * gesture whose Position matches. Lookups by UserControlFunctionType check every gesture for any
 * match. Each method returns false when nothing matches or an ear-to-ear adjustment is absent.
 */
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    public static class UserControlFeatureExtensions
    {
        public static bool IsUserControlEnabled(this IUserControlsFeature userControlsFeature, UserControlFunction userControlFunction)
        {
            // If several gestures share this position, only the first in Values enumeration order
            // decides the result.
            return userControlsFeature.Gestures.Values.FirstOrDefault(g => g.Position == userControlFunction)?.Enabled ?? false;
        }

        public static bool IsUserControlEarToEarEnabled(this IUserControlsFeature userControlsFeature, UserControlFunction userControlFunction)
        {
            return userControlsFeature.Gestures.Values.FirstOrDefault(g => g.Position == userControlFunction)?.EarToEarAdjustment?.Enabled ?? false;
        }

        public static bool IsUserControlEarToEarSet(this IUserControlsFeature userControlsFeature, UserControlFunction userControlFunction)
        {
            return userControlsFeature.Gestures.Values.FirstOrDefault(g => g.Position == userControlFunction)?.EarToEarAdjustment?.Position ?? false;
        }

        public static bool IsUserControlEarToEarSet(this IUserControlsFeature userControlsFeature, UserControlFunctionType functionType)
        {
            // Unlike the overload above, this is true if any gesture of this type has its
            // ear-to-ear flag set, checked through IsEarToEarSet.
            return userControlsFeature.Gestures.Values.Any(x => x.Position.ToUserControlFunctionType() == functionType && x.IsEarToEarSet());
        }

        public static bool IsUserControlTypeEnabled(this IUserControlsFeature userControlsFeature, UserControlFunctionType userControlFunctionType)
        {
            // This only checks that some gesture is assigned this type; the gesture's Enabled flag
            // is not consulted.
            return userControlsFeature.Gestures.Values.Any(gesture => gesture.Position.ToUserControlFunctionType() == userControlFunctionType);
        }

        public static bool IsOtherSideE2EFunctionEnabled(this IUserControlsFeature userControlsFeature, UserControlOtherSideE2EFunction function)
        {
            // A function with no entry in the map counts as not enabled instead of throwing.
            return userControlsFeature.OtherSideE2EFunctionEnableAdjustments.TryGetValue(function, out var enableAdjustment) && enableAdjustment.Position;
        }
    }
}
