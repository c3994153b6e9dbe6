/*
 * Immutable event arguments carrying an old and a new value, with two subclasses that also record
 * which side changed, one as a single Side and one as a FittingSide, which can also be Binaural or
 * None.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Components
{
    public class ValueChangedEventArgs<T> : EventArgs, IValueChangedEventArgs<T>
    {
        public T OldValue { get; }
        public T NewValue { get; }

        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }
    
    public class SingleSideValueChangedEventArgs<T> : ValueChangedEventArgs<T>
    {
        public Side Side { get; }

        public SingleSideValueChangedEventArgs(T oldValue, T newValue, Side side)
            : base(oldValue, newValue)
        {
            this.Side = side;
        }
    }
    
    public class FittingSideValueChangedEventArgs<T> : ValueChangedEventArgs<T>
    {
        public FittingSide Side { get; }

        public FittingSideValueChangedEventArgs(T oldValue, T newValue, FittingSide side)
            : base(oldValue, newValue)
        {
            this.Side = side;
        }
    }
}
