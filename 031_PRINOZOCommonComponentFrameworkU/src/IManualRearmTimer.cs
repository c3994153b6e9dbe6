using System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// A one-shot timer whose due time is set again by each Change call.
    /// </summary>
    public interface IManualRearmTimer<T> : IDisposable
    {
        event EventHandler<T> Elapsed;

        void Change(TimeSpan dueTime);
    }
}
