using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Rule which disables binaural functions like RotateLeftIncrease if the other side feature cannot be found
    /// </summary>
    public class DisableBinauralFunctionsRule
    {
        private readonly IGestureAdjustment _gesture;
        private readonly Func<IUserControlsFeature> _otherSideUserControls;

        /// <summary>
        /// Creates a <see cref="DisableBinauralFunctionsRule"/>
        /// </summary>
        public DisableBinauralFunctionsRule(IGestureAdjustment gesture, Func<IUserControlsFeature> otherSideUserControls)
        {
            _gesture = gesture.ThrowIfNull("gesture");
            _otherSideUserControls = otherSideUserControls.ThrowIfNull("otherSideUserControls");
        }

        /// <summary>
        /// Will get called, when the rule, owning this method is applied.
        /// </summary>
        /// <param name="args">Contains the old and new position of the <see cref="UserControlFunction"/></param>
        public void Apply(PositionChangedEventArgs<UserControlFunction> args)
        {
            // Only leaving a binaural composite direction matters; changes during deserialization
            // are ignored.
            if (args.IsDeserializing || !args.OldPosition.IsBinauralCompositeDirection())
                return;

            // The other side is looked up lazily on each call, so a side added later keeps the
            // function available.
            if (_otherSideUserControls.Invoke() != null)
                return;

            // The function just left is disabled, so it cannot be picked again while there is no
            // other side.
            _gesture.PositionMap[args.OldPosition].Enabled = false;
        }
    }
}
