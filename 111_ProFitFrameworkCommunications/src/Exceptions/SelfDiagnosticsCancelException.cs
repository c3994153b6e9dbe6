/*
 * Self-diagnostics exception for a cancelled run. It forwards the message, inner exception and
 * optional fitting side unchanged to SelfDiagnosticsException.
 */
namespace ProFit.Framework.Communications.Exceptions
{
    using System;
    using ProFit.Framework.Components; /* FittingSide */

    public class SelfDiagnosticsCancelException : SelfDiagnosticsException
    {
        public SelfDiagnosticsCancelException(string message)
            : base(message)
        {
        }

        public SelfDiagnosticsCancelException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public SelfDiagnosticsCancelException(FittingSide side, string message, Exception inner)
            : base(side, message, inner)
        {
        }
    }
}
