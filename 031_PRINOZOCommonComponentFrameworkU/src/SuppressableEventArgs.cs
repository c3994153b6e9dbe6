using System;
using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// The arguments of every raise of a wrapped event that a <see cref="SuppressableEvent{TEventArgs}"/> held back,
    /// in the order they were raised.
    /// </summary>
    public class SuppressableEventArgs<TEventArgs> : EventArgs where TEventArgs : EventArgs
    {
        public SuppressableEventArgs(IReadOnlyList<TEventArgs> allEventArgs)
        {
            AllEventArgs = allEventArgs;
        }

        public IReadOnlyList<TEventArgs> AllEventArgs { get; }
    }
}
