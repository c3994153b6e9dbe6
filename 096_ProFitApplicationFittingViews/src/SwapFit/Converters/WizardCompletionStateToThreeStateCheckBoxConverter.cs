/*
 * Converts a wizard step state into a value for a three-state check box: Complete gives true,
 * CurrentStep gives null (indeterminate), and every other state gives false. It converts in one
 * direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ProFit.Application.FittingViews.SwapFit;

namespace ProFit.Application.FittingViews.SwapFit.Converters
{
    public class WizardCompletionStateToThreeStateCheckBoxConverter :IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            WizardStepState wizardStepState;
            // Parsing the value's text, ignoring case, accepts either an enum value or its name as
            // a string. Text that does not parse falls through to false.
            if (Enum.TryParse(value.ToString(), true, out wizardStepState))
            {
                if (wizardStepState == WizardStepState.Complete)
                {
                    return true;
                }

                if (wizardStepState == WizardStepState.CurrentStep)
                {
                    return null;
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back from the check box is not supported.
            throw new System.NotSupportedException();
        }
    }
}
