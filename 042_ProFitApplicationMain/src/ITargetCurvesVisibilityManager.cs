using System;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Governs the target curves' visibility (TargetCurvesVisibilityManager, ReportTargetCurvesVisibilityManager); the
    /// twin of IResponseCurvesVisibilityManager. Disposable, so a holder must dispose it when the curves go away.
    /// </summary>
    public interface ITargetCurvesVisibilityManager : IDisposable
    {
        void RefreshRules();
        void RefreshVisibility();
    }
}
