/*
 * A view shown with ShowDialog and closed from code through ForceClose; also disposable.
 */
using System;

namespace ProFit.Application.MVC
{
    public interface IDialogView : IView, IDisposable
    {
        void ShowDialog();

        void ForceClose();
    }
}
