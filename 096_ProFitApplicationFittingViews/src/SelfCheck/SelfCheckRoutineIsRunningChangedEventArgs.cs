/*
 * Event data carrying a read-only flag, fixed at construction, that tells whether the self-check
 * routine runs.
 */
using System;


namespace ProFit.Application.FittingViews.SelfCheck;


public class SelfCheckRoutineIsRunningChangedEventArgs : EventArgs
{
    public bool IsRunning { get; }

    public SelfCheckRoutineIsRunningChangedEventArgs(bool isRunning)
    {
        IsRunning = isRunning;
    }
}
