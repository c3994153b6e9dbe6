using System;

namespace ProFit.Setup.InstallProcess
{
    /// <summary>
    /// Carries the exit code of a failed silent install step up to the window, which ends the program with it.
    /// </summary>
    public class SilentExceptionEventArgs : EventArgs
    {
        public int ErrorCode { get; private set; }

        public SilentExceptionEventArgs(int errorCode)
        {
            ErrorCode = errorCode;
        }
    }
}
