using System;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Keeps the soft, average and loud target curves of a graph shown or hidden by its rules.
    /// </summary>
    public interface ITargetCurvesVisibilityManager : IDisposable
    {
        void RefreshRules();
        void RefreshVisibility();
    }
}
