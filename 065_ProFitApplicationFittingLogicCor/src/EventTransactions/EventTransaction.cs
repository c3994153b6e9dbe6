/*
 * Base lifetime for an event transaction. When it has a context, the constructor opens an undo
 * transaction and begins a session adjustment. The first Dispose call releases the subclass's
 * resources first. It then ends, aborts or rolls back the undo transaction as the context
 * requests, ends the session adjustment, and finally deregisters from the manager. A null context
 * skips all undo and session-note work, but cleanup and deregistration still run.
 */
using System;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Configuration;
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    internal abstract class EventTransaction : IEventTransaction
    {
        private readonly IEventTransactionManager _manager;
        private readonly AdjustmentEngine _adjustmentEngine;
        private readonly IEventTransactionContext _context;

        /// <summary>
        /// This makes Dispose run at most once, so the undo transaction is not closed twice and the
        /// manager does not get RemoveTransaction twice.
        /// </summary>
        private bool _disposeAlreadyCalled;

        protected abstract void DisposeInternal();

        public EventTransaction(IEventTransactionManager manager, AdjustmentEngine adjustmentEngine, IEventTransactionContext context)
        {
            _manager = manager.ThrowIfNull(nameof(manager));
            _adjustmentEngine = adjustmentEngine.ThrowIfNull(nameof(adjustmentEngine));
            _context = context;

            if (_context != null)
            {
                GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(_context.UndoText, _context.SessionNotesAdjustmentContext?.UndoSynchronizationId);

                _adjustmentEngine.BeginSessionAdjustment();
            }
        }


        public void Dispose()
        {
            if (!_disposeAlreadyCalled)
            {
                _disposeAlreadyCalled = true;

                DisposeInternal();

                if (_context != null)
                {
                    bool anythingAdjusted = false;

                    switch (_context.UndoOperation)
                    {
                        case UndoOperation.End:
                            // The session-notes undo text is used only when the setting is exactly
                            // true, falling back to the context's UndoText when it is null. A
                            // false or missing setting always uses the context's UndoText.
                            var undoText = AppConfigSettings.GetAppSettingBool("UseSessionNotesUndoText") == true ? _context.SessionNotesAdjustmentContext?.UndoText ?? _context.UndoText : _context.UndoText;
                            anythingAdjusted = GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd(undoText, _context.SessionNotesAdjustmentContext?.UndoSynchronizationId);
                            break;
                        case UndoOperation.Abort:
                            GlobalFittingData.Instance.UndoMgr.UndoTransactionAbort();
                            break;
                        case UndoOperation.Rollback:
                            GlobalFittingData.Instance.UndoMgr.UndoTransactionRollBack();
                            break;
                        default:
                            // The flag is already set here, so after this throw
                            // EndSessionAdjustment and RemoveTransaction are never reached.
                            throw new NotImplementedException();
                    }

                    // Track whether adjustment really happened.
                    var anythingAdjustedWithAlwaysNoting = anythingAdjusted || _context.SessionNotesAdjustmentContext?.Details?.AlwaysNote == true;
                    // Abort and Rollback leave anythingAdjusted false, so they pass the
                    // session-notes context only when AlwaysNote is true. Otherwise null is
                    // passed.
                    _adjustmentEngine.EndSessionAdjustment(anythingAdjustedWithAlwaysNoting ? _context.SessionNotesAdjustmentContext : null);
                }

                // Deregistration comes last, after every undo and adjustment step has completed.
                _manager.RemoveTransaction(this);
            }
        }
    }
}
