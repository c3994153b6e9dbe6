using System;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Raised when required dependencies found no candidate; the message lists them all.
    /// </summary>
    [Serializable]
    public class UnknownComponentDependencyException : Exception
    {
        public UnknownComponentDependencyException(string message)
            : base(message)
        {
        }
    }
}
