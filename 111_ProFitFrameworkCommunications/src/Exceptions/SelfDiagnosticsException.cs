/*
 * Base communications exception for self-diagnostics, from which the cancel and fail exceptions
 * derive. Its constructors forward the message, inner exception and optional fitting side.
 */
namespace ProFit.Framework.Communications.Exceptions
{
    using System;
    using ProFit.Framework.Components; /* FittingSide */

    public class SelfDiagnosticsException : CommunicationsException
    {
        public SelfDiagnosticsException(string message)
            : base(message)
        {
        }

        public SelfDiagnosticsException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public SelfDiagnosticsException(FittingSide side, string message, Exception inner)
            : base(side, message, inner)
        {
        }
    }
}
