/*
 * Event data with one flag, set at construction, saying whether to exit HAT.
 */
using System;

namespace ProFit.Application.MVC
{
    public class ChangeHATEventArgs : EventArgs
    {
        public bool ExitHAT { get; private set; }

        public ChangeHATEventArgs(bool exitHAT)
        {
            ExitHAT = exitHAT;
        }
    }
}
