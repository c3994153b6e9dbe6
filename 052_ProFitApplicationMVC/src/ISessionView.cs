/*
 * A disposable session view typed by SessionModel, SessionControllerBase and SessionViewType,
 * adding alerts for initial-item errors, missing selections and an invalid side.
 */
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.MVC
{
    public interface ISessionView : IView<SessionModel, SessionControllerBase, SessionViewType>, IDisposable
    {
        void AlertToErrorWithInitialItem();

        void AlertToCannotStartFittingWithoutSelection();

        void AlertToInvalidSelectionsButWillProceed(FittingSide invalidSide);
    }
}
