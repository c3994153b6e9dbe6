using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Shows weird semantics: When the indicator speech language is set to None, the user control gesture "manual alert" is disabled
    /// and the only available setting is "Disabled".
    /// It's activated for any other speech language than "None".
    /// </summary>
    public class EnableManualAlertByIndicatorLanguageRule : IAdjustmentPositionDependencyRule<IndicatorSpeechLanguage, UserControlFunction>
    {
        private static EnableManualAlertByIndicatorLanguageRule _common;

        public static EnableManualAlertByIndicatorLanguageRule Common => ThreadSafe.LazyInit(ref _common, () => new EnableManualAlertByIndicatorLanguageRule());

        /// <inheritdoc />
        public void Apply(IReadOnlyAdjustment<IndicatorSpeechLanguage> changingAdjustment, PositionChangedEventArgs<IndicatorSpeechLanguage> positionChangeInfo, IAdjustment<UserControlFunction> affectedAdjustment)
        {
	        var source = changingAdjustment;
	        var target = affectedAdjustment;

	        // Language None first moves a selected manual alert to Disabled, then blocks the
	        // option, so the target never holds a disabled value.
	        if (source.Position == IndicatorSpeechLanguage.None)
	        {
				if (target.Position == UserControlFunction.ManualAlert)
				{
					target.Position = UserControlFunction.Disabled;
				}
				target.PositionMap[UserControlFunction.ManualAlert].Enabled = false;
	        }
	        else
	        {
		        // Any other language enables manual alert again but leaves the current position
		        // unchanged.
		        target.PositionMap[UserControlFunction.ManualAlert].Enabled = true;
            }
        }
    }
}
