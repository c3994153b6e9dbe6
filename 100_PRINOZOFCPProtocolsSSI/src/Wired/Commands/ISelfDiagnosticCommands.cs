/*
 * Two awaitable calls that take no input: one records a diagnostic baseline, the other performs
 * diagnostics.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface ISelfDiagnosticCommands
    {
        Task RecordDiagnosticBaselineAsync();
        Task PerformDiagnosticsAsync();
    }
}
