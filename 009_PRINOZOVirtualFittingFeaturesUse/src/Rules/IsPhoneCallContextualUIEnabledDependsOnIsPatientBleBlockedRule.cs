using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// This rule observes the value of the patient control item and if its value changes the PhoneCall function is set to the opposite of IsPatientBleBlocked
    /// </summary>
    public class IsPhoneCallContextualUIEnabledDependsOnIsPatientBleBlockedRule :
        IAdjustmentPositionDependencyRule<bool, bool>
    {
        private static IsPhoneCallContextualUIEnabledDependsOnIsPatientBleBlockedRule _common;

        /// <summary>
        /// Singleton instance of <see cref="IsPhoneCallContextualUIEnabledDependsOnIsPatientBleBlockedRule"/>
        /// </summary>
        public static IsPhoneCallContextualUIEnabledDependsOnIsPatientBleBlockedRule Common =>
            ThreadSafe.LazyInit(ref _common,
                () => new IsPhoneCallContextualUIEnabledDependsOnIsPatientBleBlockedRule());

        /// <summary>
        /// Creates an <see cref="IsPhoneCallContextualUIEnabledDependsOnIsPatientBleBlockedRule"/>.
        /// </summary>
        protected IsPhoneCallContextualUIEnabledDependsOnIsPatientBleBlockedRule()
        {
        }

        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment,
            PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            // Enabled is cleared first, and the position is set even when disabled, so a blocked
            // patient BLE forces phone call contextual UI to false.
            affectedAdjustment.Enabled = !positionChangeInfo.NewPosition;

            affectedAdjustment.SetPositionEvenIfDisabled(!positionChangeInfo.NewPosition);
        }
    }
}
