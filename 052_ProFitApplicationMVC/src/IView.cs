/*
 * Untyped view base: model as object, controller, an object-based view-type test, a disposed flag
 * and a description.
 */
using System;

namespace ProFit.Application.MVC
{
    public interface IView : IDisposable
    {
        object GetModel();

        Controller GetController();

        bool IsViewType(object type);

        bool IsDisposed { get; }

        string GetViewDescription();
    }
}
