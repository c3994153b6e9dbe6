/*
 * Event data that reports a progress value together with the side of the hearing system it belongs
 * to.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;


namespace PRINOZO.Fitting.Services.SwapFit
{
    public class SwapFitProgressEventArgs : EventArgs
    {
        public int Progress { get; }

        public SwapFitProgressEventArgs(int progress, Side side)
        {
            Progress = progress;
            Side = side;
        }

        public Side Side { get; }
    }
}
