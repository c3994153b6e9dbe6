/*
 * Wraps a getter and a setter delegate so that a value stored elsewhere can be read and written
 * through one object.
 */
using System;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters
{
    public class DelegateProperty<T>
    {
        private readonly Func<T> get;
        private readonly Action<T> set;

        public DelegateProperty(Func<T> get, Action<T> set)
        {
            this.get = get;
            this.set = set;
        }

        public T Get() => @get();
        public void Set(T t) => set(t);
    }
}
