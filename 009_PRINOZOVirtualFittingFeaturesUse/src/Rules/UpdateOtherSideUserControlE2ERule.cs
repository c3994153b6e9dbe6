using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Updates any computed E2E information on our other side user control.
    /// </summary>
    public class UpdateOtherSideUserControlE2ERule
    {
        private readonly IUserControlsFeature _thisSideUserControlsFeature;
        private readonly IUserControlsFeature _otherSideUserControlsFeature;
        private readonly bool _isPiccolo;

        /// <summary>
        /// Instanziate the rule
        /// </summary>
        /// <param name="thisSideUserControlsFeature"> Our side's user controls feature. </param>
        /// <param name="otherSideUserControlsFeature"> Other side's user controls feature. </param>
        /// <param name="isPiccolo"> Indicates if the solution is Piccolo or not. </param>
        public UpdateOtherSideUserControlE2ERule(IUserControlsFeature thisSideUserControlsFeature, 
            IUserControlsFeature otherSideUserControlsFeature,
            bool isPiccolo)
        {
            _thisSideUserControlsFeature = thisSideUserControlsFeature.ThrowIfNull(nameof(thisSideUserControlsFeature));
            _otherSideUserControlsFeature = otherSideUserControlsFeature.ThrowIfNull(nameof(otherSideUserControlsFeature));
            _isPiccolo = isPiccolo;
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        public void Apply()
        {
            // Each function that has an E2E enable adjustment for the other side gets an updated
            // value.
            foreach (var e2eEnable in _thisSideUserControlsFeature.OtherSideE2EFunctionEnableAdjustments)
            {
                // Rule: If the other side has ear to ear set for this function, we should have ear to ear set for this function.
                var otherEarToEarSet = _otherSideUserControlsFeature.IsUserControlEarToEarSet(e2eEnable.Key.FunctionType);
                var thisEarToEarSet = _thisSideUserControlsFeature.IsUserControlEarToEarSet(e2eEnable.Key.FunctionType);
                // With isPiccolo only the other side counts; otherwise E2E set on either side
                // turns it on.
                e2eEnable.Value.Position = _isPiccolo ? otherEarToEarSet : otherEarToEarSet || thisEarToEarSet;
            }
        }
    }
}
