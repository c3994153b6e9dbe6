/*
 * Brackets undo recording: construction begins a transaction with the given text on the global
 * undo manager, and Dispose ends it, so a using block groups the changes in between.
 */
using System;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class UndoTransaction : IDisposable
    {
        public UndoTransaction(string undoText)
        {
            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(undoText, null);
        }

        public void Dispose()
        {
            GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();
        }
    }
}
