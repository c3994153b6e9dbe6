using System;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Keeps the input stimulus curves of a graph shown or hidden by its rules.
    /// </summary>
    public interface IInputStimulusCurvesVisibilityManager : IDisposable
    {
        void RefreshRules();
        void RefreshVisibility();
    }
}
