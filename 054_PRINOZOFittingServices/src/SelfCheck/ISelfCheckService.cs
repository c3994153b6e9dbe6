using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.Fitting.Services.SelfCheck
{
    /// <summary>
    /// Runs the aid's self-check: records the baseline, performs the diagnostics, clears them, and keeps the last
    /// result with the session.
    /// </summary>
    public interface ISelfCheckService : IFittingService, ISerializable, ISupportAsyncInitialization,
        IDependencyResolutionListener, IMatrixChangeListener
    {
        bool IsBaselineAttempted { get; }

        bool IsBaselineCaptured { get; }

        bool IsBaselineSupported { get; }

        bool IsMicrophoneInSafeMode { get; }

        bool IsDataSimulated { get; }

        ISelfCheckDiagnosticResult SelfCheckDiagnosticResult { get; }

        Task PerformDiagnosticsAsync();

        Task RecordDiagnosticBaselineAsync();

        Task ClearTestDataAsync();
    }
}
