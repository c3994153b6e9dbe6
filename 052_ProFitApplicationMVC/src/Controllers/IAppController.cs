/*
 * Declares what the application controller exposes: a dialog-cancel event, forced session exit
 * with an optional navigateAction callback, fitting navigation returning a NavigationResult, the
 * top-most and active views, and app settings.
 */
using PRINOZO.Fitting.Services;
using ProFit.Framework.Configuration;
using ProFit.Framework.UnhandledExceptions;
using System;

namespace ProFit.Application.MVC.Controllers
{
    public interface IAppController
    {
        event EventHandler DialogCancel;

        void ForceExitSessionWithoutPrompts(Action navigateAction = null);

        NavigationResult NavigateToFitting(FittingViewType type);

        IView TopMostView { get; }

        IView ActiveView { get; }

        IAppSettingsManager AppSettingsManager { get; }
    }
}
