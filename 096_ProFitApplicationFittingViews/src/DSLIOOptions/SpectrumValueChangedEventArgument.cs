/*
 * Carries the changed SpectrumValue and its Device; DSLv5Options uses Device to pick the opposite
 * side.
 */
using System;

namespace ProFit.Application.FittingViews.DSLIOOptions
{
    public class SpectrumValueChangedEventArgument : EventArgs
    {

        public SpectrumValueChangedEventArgument(SpectrumValue value)
        {
            SpectrumValue = value;
        }

        public Device Device { get; set; }

        public SpectrumValue SpectrumValue { get; set; }
    }
}
