/*
 * Carries a finished step's size and whether to show progress; the one-argument constructor shows
 * progress by default.
 */
using System;

namespace ProFit.Setup.InstallProcess;

public class InstallItemCompleteEventArgs : EventArgs
{
    public int InstallSize { get; private set; }

    public bool ShowProgress { get; private set; }


    public InstallItemCompleteEventArgs(int installSize, bool showProgress)
    {
        this.InstallSize = installSize;
        this.ShowProgress = showProgress;
    }

    public InstallItemCompleteEventArgs(int installSize)
    {
        this.InstallSize = installSize;
        this.ShowProgress = true;
    }
}
