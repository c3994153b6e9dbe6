/*
 * Carries the options for leaving a session (shutting down, whether prompts and cancel are
 * allowed, the exit prompt and the save-prompt text) and runs a supplied callback when disposed.
 * After that callback it sets an awaitable event, so other code can wait until the context has
 * been disposed.
 */
using System;

using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;

using Nito.AsyncEx;

namespace ProFit.Application.MVC.Controllers
{
    public class SessionExitContext : IDisposable
    {
        /// <summary>
        /// Cleared after the first Dispose, so the callback runs at most once even if Dispose is
        /// called again.
        /// </summary>
        private Action _disposeAction;

        public AsyncManualResetEvent DisposedEvent { get; } = new AsyncManualResetEvent();

        internal SessionExitContext(Action disposeAction, bool isShuttingDown = false, bool allowPrompts = true, bool allowCancel = true, SessionExitPrompt exitPrompt = null,
            string savePromptMessage = null, bool savePromptSuppressPendingWritesStatus = false)
        {
            _disposeAction = disposeAction;

            IsShuttingDown = isShuttingDown;
            AllowPrompts = allowPrompts;
            AllowCancel = allowCancel;
            ExitPrompt = exitPrompt;
            SavePromptMessage = savePromptMessage;
            SavePromptSuppressPendingWritesStatus = savePromptSuppressPendingWritesStatus;
        }

        public bool IsShuttingDown { get; }
        public bool AllowPrompts { get; }
        public bool AllowCancel { get; }
        public SessionExitPrompt ExitPrompt { get; }
        public string SavePromptMessage { get; }
        public bool SavePromptSuppressPendingWritesStatus { get; }

        public void Dispose()
        {
            _disposeAction?.Invoke();
            _disposeAction = null;
            // Set only after the callback has run, so awaiters resume once cleanup is done; later
            // Dispose calls leave the event set.
            DisposedEvent.Set();
        }
    }
}
