namespace PRINOZO.FCP.Programmers.BLE
{
    using System;

    /// <summary>
    /// Thrown when a BLE programmer's transceiver does not answer.
    /// </summary>
    public class TransceiverNotRespondingException : ProgrammerException
    {
        public TransceiverNotRespondingException(string message)
            : base(message)
        {
        }

        public TransceiverNotRespondingException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
