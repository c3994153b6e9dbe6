/*
 * Raises BeforeTransferStarted so that listeners can act just before a transfer begins.
 */
using System;

namespace ProFit.Application.FittingViews.SwapFit
{
    public interface ITransferViewModel
    {
        event EventHandler BeforeTransferStarted;
    }
}
