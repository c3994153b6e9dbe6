using System;
using System.ComponentModel;
using System.Windows.Forms;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main
{
    /// <summary>
    /// A dialog window usable both as a Windows Forms owner handle and as an IDialogOwner for
    /// further dialogs.
    /// </summary>
    public interface INativeWindow : IDialogOwner, IWin32Window, ITopMostDialogOwner
    {
        /// <summary>
        /// The resut of a modal show. Can be a ModalResult when you're using the modal wrapper. Otherwise, it can be a DialogResult
        /// or a boolean (assuming there is an intuitive OK and cancel) or whatever result you would like to return to the 
        /// owner of the dialog.
        /// </summary>
        object DialogResult { get; }

        /// <summary>
        /// Write-only; tells the window whether its DialogResult will be read through the modal
        /// wrapper.
        /// </summary>
        bool UsingModalWrapper { set; }

        /// <summary>
        /// When true, the window asks its caller not to show it at all.
        /// </summary>
        bool ShouldSkipShow { get; }

        // note that we do not have PositionChanged event. Please see the comment in TopLevelContentControl for more details.

        event EventHandler ContentRendered;

        event CancelEventHandler Closing;

        event System.EventHandler Closed;

        /// <summary>
        /// Blocks until the window closes; read DialogResult afterwards.
        /// </summary>
        void ShowDialog(IDialogOwner owner);

        void Close();
    }
    
    /// <summary>
    /// Work the window needs done only after it has closed.
    /// </summary>
    internal interface IPostCloseActions
    {
        void PerformPostCloseActions();
    }
}
