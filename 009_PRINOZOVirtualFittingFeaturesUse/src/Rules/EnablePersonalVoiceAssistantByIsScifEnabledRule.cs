using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// If the underlying IsScifEnabled adjustment is set to true, PersonalVoiceAssistant is replaced with "Disabled" and disabled as a possible value. If the adjustment is false, PersonalVoiceAssistant is instead available for user selection.
    /// </summary>
    public class EnablePersonalVoiceAssistantByIsScifEnabledRule : IAdjustmentPositionDependencyRule<bool, UserControlFunction>
    {
        private static EnablePersonalVoiceAssistantByIsScifEnabledRule _common;

        /// <summary>
        /// Singleton instance of <see cref="EnablePersonalVoiceAssistantByIsScifEnabledRule"/>
        /// </summary>
        public static EnablePersonalVoiceAssistantByIsScifEnabledRule Common => ThreadSafe.LazyInit(ref _common, () => new EnablePersonalVoiceAssistantByIsScifEnabledRule());

        /// <inheritdoc />
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<UserControlFunction> affectedAdjustment)
        {
            var source = changingAdjustment;
            var target = affectedAdjustment;
            
            // A selected personal voice assistant is moved to Disabled before the option is
            // blocked.
            if (source.Position)
            {
                if (target.Position == UserControlFunction.PersonalVoiceAssistant)
                {
                    target.Position = UserControlFunction.Disabled;
                }
            }

            // Runs on every change, so clearing the flag makes the option available again without
            // changing the position.
            target.PositionMap[UserControlFunction.PersonalVoiceAssistant].Enabled = !source.Position;
        }
    }
}
