namespace PRINOZO.FCP.Programmers.BLE
{
    using System;

    /// <summary>
    /// Thrown when a BLE programmer device is not found or does not answer.
    /// </summary>
    public class ProgrammerNotRespondingException : ProgrammerException
    {
        public ProgrammerNotRespondingException(string message)
            : base(message)
        {
        }

        public ProgrammerNotRespondingException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
