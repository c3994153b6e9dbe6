/*
 * Self-diagnostics exception for a failed run. Its three constructors forward the message, inner
 * exception and optional fitting side to SelfDiagnosticsException.
 */
namespace ProFit.Framework.Communications.Exceptions
{
    using System;
    using ProFit.Framework.Components; /* FittingSide */

    public class SelfDiagnosticsFailException : SelfDiagnosticsException
    {
        public SelfDiagnosticsFailException(string message)
            : base(message)
        {
        }

        public SelfDiagnosticsFailException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public SelfDiagnosticsFailException(FittingSide side, string message, Exception inner)
            : base(side, message, inner)
        {
        }
    }
}
