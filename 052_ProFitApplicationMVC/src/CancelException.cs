using System;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Thrown when the user cancels an operation (a declined confirmation, a cancelled selection);
    /// callers catch it to abandon the operation quietly.
    /// </summary>
    public class CancelException : Exception
    {
        public CancelException()
        {
        }

        public CancelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
