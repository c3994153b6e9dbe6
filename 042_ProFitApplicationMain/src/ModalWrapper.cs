using System;
using System.ComponentModel;
using System.Collections.Generic;
using ProFit.Framework.Components;

using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main
{
    class ModalWrapper
    {
        public bool QueuedForClosing = false;
        private INativeWindow _NativeWindow;
        /// <summary>
        /// Shared across all wrappers: the top entry is the dialog that owns the next one shown.
        /// </summary>
        protected static Stack<ModalWrapper> _ActiveDialogs = new Stack<ModalWrapper>(3); //Windows are supposed to only allow 2 levels deep
        private bool HasFinalized = false;
        Action Finalize;
        object _CachedDialogResult;

        public ModalWrapper(INativeWindow nativeWindow)
        {
            _NativeWindow = nativeWindow;
        }

        private void ModalBegin()
        {
            _ActiveDialogs.Push(this);
        }

        /// <summary>
        /// Returns false when this dialog is not on top, so the caller can defer its close until
        /// the dialogs above it have gone.
        /// </summary>
        private bool ModalEnd()
        {
            if (QueuedForClosing)
                return false;

            //Not display? Must mean that someone else is popping items from the stack before this guy was able to tell the stack this was closed.  
            if (_ActiveDialogs.Peek()._NativeWindow != _NativeWindow)
                return false;

            _ActiveDialogs.Pop();

            // Dialogs below that asked to close while covered are closed now, top to bottom, once
            // they become uppermost.
            while (_ActiveDialogs.Count > 0 && _ActiveDialogs.Peek().QueuedForClosing)
                _ActiveDialogs.Pop()._NativeWindow.Close();

            return true;
        }

        private IDialogOwner GetLatestModalDialogOwner(out bool anyDialogsOpen)
        {
            if (_ActiveDialogs.Count > 0)
            {
                anyDialogsOpen = true;
                return _ActiveDialogs.Peek()._NativeWindow;
            }
            else
            {
                anyDialogsOpen = false;
                return ProFitController.Instance.View;
            }
        }

        public void ShowFormAsModal()
        {
            if (_NativeWindow == null)
                throw new Exception("Cannot show null form as modal");

            _NativeWindow.Closing += new CancelEventHandler(_Form_Closing);

            bool anyDialogsOpenBeforeThisOne;
            IDialogOwner owner = GetLatestModalDialogOwner(out anyDialogsOpenBeforeThisOne);

            // Runs both from Closed and from the finally block; HasFinalized makes the second call
            // a no-op.
            Finalize = () =>
            {
                if (HasFinalized)
                    return;

                ApplicationCursorManager.RestoreFromCursor(CursorType.Busy);

                if (_ActiveDialogs.Count > 0 && _ActiveDialogs.Peek() == this)
                    _ActiveDialogs.Pop();

                // Only the first dialog in a chain clears the flag, so the main view stays blocked
                // while nested dialogs hand over.
                if (!anyDialogsOpenBeforeThisOne)
                {
                    ProFitController.Instance.View.IsModalDialogOpen = false;
                }

                _NativeWindow.UsingModalWrapper = false;
                HasFinalized = true;
            };

            try
            {
                _NativeWindow.UsingModalWrapper = true;

                //Marking as modal dialog on/off, this can be done here.  Fixes issue where dialog doesn't have an owner (which previously also disabled the hotkeys)
                ModalBegin();
                Win32.CloseSplashScreen();

                //Only set toplevel screen to disabled (i.e. disable all functionality on the top level screen... prevents right-clicks) if this is the first dialog.
                //so if we have a dialog open, and then another, we don't want to re-enable it inbetween those dialog states, else for a split second users can do actions on the toplevel window until the new dialog opens.
                if (!anyDialogsOpenBeforeThisOne)
                {
                    // FYI: IsModalDialogOpen is being set here before ShowDialog.
                    // And will be unset in ModalWrapper.Finalize, 
                    // which is called after window is unset as dialog (via ShowDialog).
                    ProFitController.Instance.View.IsModalDialogOpen = true;
                }

                ProFitController.Instance.View.FocusOnTopMostWindow();

                try
                {
                    if(!_NativeWindow.ShouldSkipShow)
                    {
                        _NativeWindow.ContentRendered += delegate(object s, EventArgs e)
                        {
                            ApplicationCursorManager.SetCursor(CursorType.Busy, CursorBehavior.OverrideAll);
                        };

                        // Finalize can run here, before ShowDialog returns, so cleanup does not
                        // wait on the blocking call unwinding.
                        _NativeWindow.Closed += (a, b) => Finalize();

                        //Need to know when closing so that if there are other dialogs open above this one, we can close those forcefully otherwise inspire freezes.
                        //if user wants these to stay open, they need to have their own modal wrappers.
                        _NativeWindow.Closing += OnClosing;

                        // Blocks until the dialog closes.
                        _NativeWindow.ShowDialog(owner);
                    }
                }
                catch (Exception exception)
                {
                    BasicLogManager.GetLogger(_NativeWindow.GetType()).Error("Error displaying dialog - " + exception.Message, null);
                    // The original exception is logged and wrapped into the message text; the
                    // finally block still restores cursor and modal state.
                    throw new Exception($"Error while showing dialog: {exception.ToString()}");
                }
            }
            finally
            {
                Finalize();
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                // A close is cancelled only the first time it is refused; the second request from
                // the stack unwinding goes through because QueuedForClosing is then set.
                if (!ModalEnd() && !QueuedForClosing)
                    e.Cancel = true;
                QueuedForClosing = true;
            }
        }

        //This gets shown to the caller after this modal dialog has already been lost.
        void _Form_Closing(object sender, CancelEventArgs e)
        {
           // Captured during Closing because the wrapped window may no longer give the result
           // after it has closed.
           _CachedDialogResult = _NativeWindow.DialogResult;
        }

        public object DialogResult
        {
            get
            {
                return _CachedDialogResult;
            }
        }

    }
}
