namespace PRINOZO.FCP.Programmers
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when a programmer, or a device behind it, cannot do what was asked.
    /// </summary>
    [Serializable]
    public class ProgrammerException : Exception
    {
        public ProgrammerException()
        {
        }

        public ProgrammerException(string message)
            : base(message)
        {
        }

        public ProgrammerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ProgrammerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
