/*
 * Exception for audiogram errors, with a message and an optional inner exception.
 */
using System;

namespace ProFit.Application.FittingLogicCore;

public class AudiogramException : Exception
{
    public AudiogramException(string message, Exception innerException = null) : base(message, innerException)
    {
    }
}
