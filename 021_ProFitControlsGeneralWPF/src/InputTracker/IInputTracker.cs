/*
 * Reports whether the last input came from mouse or keyboard; tracking is acquired as a disposable
 * scope.
 */
using System;

namespace ProFit.Controls.General.WPF.InputTracker
{
    public enum InputSource
    {
        Mouse,
        Keyboard
    }

    public interface IInputTracker
    {
        InputSource LastInput { get; }

        IDisposable AcquireInputTrackingScope();

    }
}
