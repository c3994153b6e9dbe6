/*
 * Refreshes response-curve visibility rules and visibility state; disposable so implementations
 * can release what they hold.
 */
using System;
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;

namespace ProFit.Application.Main
{
    public interface IResponseCurvesVisibilityManager : IDisposable
    {
        void RefreshRules();
        void RefreshVisibility();
    }
}
