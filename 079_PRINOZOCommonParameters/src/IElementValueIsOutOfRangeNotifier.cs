/*
 * Declares the event implementers raise to report an out-of-range element value.
 */
using System;

namespace PRINOZO.Common.Parameters
{
    public interface IElementValueIsOutOfRangeNotifier
    {
        event EventHandler<ElementValueIsOutOfRangeEventArgs> ElementValueIsOutOfRange;
    }
}
