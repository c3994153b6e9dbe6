using System;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Raised when no supported factory creates a component of type T.
    /// </summary>
    [Serializable]
    public class UnknownComponentException<T> : Exception
    {
        public UnknownComponentException()
            : base($"No supported factory found for a component of type '{typeof(T)}'.")
        {
        }
    }
}
