/*
 * Declares the event implementers raise to report an out-of-range parameter value.
 */
using System;

namespace PRINOZO.Common.Parameters
{
    public interface IParameterValueIsOutOfRangeNotifier
    {
        event EventHandler<ParameterValueIsOutOfRangeEventArgs> ParameterValueIsOutOfRange;
    }
}
