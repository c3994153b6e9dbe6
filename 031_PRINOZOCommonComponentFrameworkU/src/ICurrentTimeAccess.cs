using System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// The current time, replaceable where tests need to control it.
    /// </summary>
    public interface ICurrentTimeAccess
    {
        DateTime UtcNow { get; }

        DateTime Now { get; }
    }
}
