/*
 * Typed view exposing Model, Controller and ViewType; TController must derive from Controller, the
 * type IView.GetController returns.
 */
using System;

namespace ProFit.Application.MVC
{
    public interface IView<TModel, TController, TViewType> : IView, IDisposable
        where TController : Controller
    {
        TModel Model { get; }

        TController Controller { get; }

        TViewType ViewType { get; }
    }
}
