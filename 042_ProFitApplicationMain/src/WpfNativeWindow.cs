using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Interop;
using Application = System.Windows.Application;
using CancelEventArgs = System.ComponentModel.CancelEventArgs;
using WindowState = System.Windows.WindowState;
using System.Runtime.InteropServices;

namespace ProFit.Application.Main
{
    //Used by inspire and others to pass a wrapper argument
    public class WpfNativeWindow : INativeWindow, IDialogOwner, System.Windows.Forms.IWin32Window, ITopMostDialogOwner
    {
        public WpfNativeWindow(WPFDialog dialog)
        {
            _Dialog = dialog;
            _Dialog.Closing += new CancelEventHandler(_Dialog_Closing);
        }

        /// <summary>
        /// Closing is refused while a window owned by this dialog is open; the owned window's close
        /// handler then force-closes this one.
        /// </summary>
        void _Dialog_Closing(object sender, CancelEventArgs e)
        {
            if (_IsAnOwnedWindowCurrentlyOpen)
            {
                e.Cancel = true;
                _WasCloseRequestedWhileOwnedWindowWasOpen = true;
            }
        }

        public IntPtr Handle
        {
            get { return _Dialog.Handle; }
        }

        public object DialogResult
        {
            get { return _Dialog.DialogResult; }
        }

        #region " Owner related code (non-INativeWindow) "

        [DllImport("user32.dll")]
        static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        #endregion

        #region " Code from IDialogOwner "

        public bool UsingModalWrapper
        {
            set
            {
                _Dialog.IsUsingModalWrapper = value;
            }
        }

        public bool ShouldSkipShow => false;

        public void ShowDialog(IDialogOwner owner)
        {
            if (owner != null)
            {
                _Dialog.SetOwner(owner);
            }

            try
            {
                // The owner is disabled only when it has a real handle, and the finally block
                // re-enables under the same test so the pair stays balanced.
                if (owner != null && owner.Handle != IntPtr.Zero)
                {
                    HwndSource ds = HwndSource.FromHwnd(owner.Handle);

                    if (ds != null)
                    {
                        var w = ds.RootVisual as System.Windows.Window;
                        // A minimized owner is restored first so the modal dialog is not shown
                        // above a hidden window.
                        if (w != null && w.WindowState == WindowState.Minimized)
                        {
                            BasicLogManager.GetLogger("")
                                .Info(
                                    message: "Bug 165039. Inspire is minimized and we are trying to show a dialog. Attempting to restore the Inspire window ...");
                            w.WindowState = WindowState.Normal;
                            BasicLogManager.GetLogger("")
                                .Info(message: "Restore succeeded!");
                        }
                    }

                    EnableWindow(owner.Handle, false);
                }

                _Dialog.ShowDialog();
            }
            finally
            {
                if (owner != null && owner.Handle != IntPtr.Zero)
                {
                    EnableWindow(owner.Handle, true);
                }
            }
        }

        public event System.EventHandler ContentRendered
        {
            add { _Dialog.ContentRendered += value; }
            remove { _Dialog.ContentRendered -= value; }
        }

        //Need to keep track of this separately because otherwise we don't know at this point which dialog was opened first.  Dialog result is not set yet when Closing is called, so we cannot tell here.  
        //Because of this, Modal wrapper cannot capture it.  So, we keep track by using a closing event here.  ProFit.Controls.General also does this.
        //if Closing wasn't handled here, ModalWrapper would expect WPF Window to be the only person interacting with the dialog result, but if you close
        //these dialogs manually then the rest of the window wouldn't be able to close out.
        public event System.ComponentModel.CancelEventHandler Closing
        {
            add { _Dialog.Closing += value; }
            remove { _Dialog.Closing -= value; }
        }

        public event System.EventHandler Closed
        {
            add { _Dialog.Closed += value; }
            remove { _Dialog.Closed -= value; }
        }

        #endregion

        #region " Code from IDialogOwner that we may not need "

        /// <summary>
        /// Both owner setters mark an owned window as open until its close event clears the flag.
        /// </summary>
        public bool SetAsOwner(TopMostDialog dialog)
        {
            _IsAnOwnedWindowCurrentlyOpen = true;
            dialog.Closed += new System.EventHandler(window_Closed);
            dialog.Owner = _Dialog;
            return true;
        }

        public void SetAsOwnerOfForm(Form form)
        {
            _IsAnOwnedWindowCurrentlyOpen = true;
            form.FormClosed += new FormClosedEventHandler(form_FormClosed);
            Win32TopLevelWindowHelpers.SetHwndAsOwner(new HandleRef(form, form.Handle), new HandleRef(_Dialog, _Dialog.Handle));
        }

        void form_FormClosed(object sender, FormClosedEventArgs e)
        {
            _IsAnOwnedWindowCurrentlyOpen = false;
            if (_WasCloseRequestedWhileOwnedWindowWasOpen)
            {
                _Dialog.ForceClose();
            }
        }

        void window_Closed(object sender, System.EventArgs e)
        {
            _IsAnOwnedWindowCurrentlyOpen = false;
            if (_WasCloseRequestedWhileOwnedWindowWasOpen)
            {
                _Dialog.ForceClose();
            }
        }

        public void Close()
        {
            _Dialog.Close();
        }

        #endregion

        private WPFDialog _Dialog;
        private bool _WasCloseRequestedWhileOwnedWindowWasOpen;
        private bool _IsAnOwnedWindowCurrentlyOpen;
    }
}
