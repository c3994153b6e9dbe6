/*
 * Event data carrying whether a close command was canceled; the flag is fixed when the instance is
 * constructed.
 */
using System;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class CloseCommandEventArgs : EventArgs
    {
        #region Constructors

        public CloseCommandEventArgs(bool isCanceled)
        {
            IsCanceled = isCanceled;
        }
        #endregion

        public bool IsCanceled { get; private set; }

    }
}
