using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Commands
{
    /// <summary>
    /// Class for handling cached command read values.
    /// </summary>
    /// <typeparam name="T">The result type of the provided command.</typeparam>
    public class CachedCommand<T>
    {
        private readonly Func<T> _command;

        private bool _valueIsInitialized;

        private T _cachedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedCommand{T}"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public CachedCommand(Func<T> command)
        {
            // A null delegate is rejected at construction, so every call to Command can invoke it.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command), "value cannot be null");
            }

            _command = command;
        }

        /// <summary>The command. This returns a cached value or initializes the value.</summary>
        /// <param name="forceRead">
        /// Flag indicating whether to skip and/or update the internal storage.
        /// </param>
        /// <returns>Returns the latest known command result. If force read is true, will update the cached value.</returns>
        public T Command(bool forceRead = false)
        {
            // The first call, or any forced call, runs the delegate; later calls return the stored
            // result without running it.
            if (!_valueIsInitialized || forceRead)
            {
                // The flag is set after the delegate returns, so if the delegate throws, the next
                // call tries again.
                _cachedValue = _command.Invoke();
                _valueIsInitialized = true;
            }

            return _cachedValue;
        }
    }
}
