/*
 * Disposable wrapper over a selectable input: a settable check state, plus read-only text, key and
 * enabled flag.
 */
using System;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    public interface ISelectionInputWrapper : IDisposable
    {
        bool Checked { get; set; }
        string Text { get; }
        string Key { get; }
        bool Enabled { get; }
    }
}
