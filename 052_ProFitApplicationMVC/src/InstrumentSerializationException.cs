/*
 * A serializable ApplicationException that passes its message and optional inner exception
 * straight to the base constructor.
 */
using System;

namespace ProFit.Application.MVC
{
    [Serializable]
    public class InstrumentSerializationException : ApplicationException
    {
        #region Constructors
        public InstrumentSerializationException(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
        #endregion
    }
}
