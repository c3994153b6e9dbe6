using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// Provides the default implementation of <see cref="ICurrentTimeAccess"/> to
    /// provide time.
    /// </summary>
    public class CurrentTimeAccess : ICurrentTimeAccess
    {
        /// <summary>
        /// Stateless, so sharing a single instance is enough. Inject ICurrentTimeAccess where tests
        /// need to control the time.
        /// </summary>
        private static CurrentTimeAccess _access;

        /// <summary>
        /// The currently active singleton <see cref="ICurrentTimeAccess"/> instance.
        /// </summary>
        public static ICurrentTimeAccess Common => ThreadSafe.LazyInit(ref _access);

        /// <summary>
        /// Gets the current time in Utc. Calls into <see cref="DateTime"/>.
        /// </summary>
        public DateTime UtcNow => DateTime.UtcNow;

        /// <summary>
        /// Gets the current time in local time. Calls into <see cref="DateTime"/>.
        /// </summary>
        public DateTime Now => DateTime.Now;
    }
}
