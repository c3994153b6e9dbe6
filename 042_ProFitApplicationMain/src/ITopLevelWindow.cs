using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main
{
    public interface ITopLevelWindow : IDialogOwner, System.Windows.Forms.IWin32Window, ITopMostDialogOwner, IWindowOwner
    {
        /// <summary>
        /// Gets the window handle used for message marshalling.
        /// </summary>
        IntPtr Handle { get; }

        /// <summary>
        /// Gets the INativeWindow was created on.
        /// </summary>
        Dispatcher Dispatcher { get; }

        /// <summary>
        /// Causes all the child windows to close as well. Used with UI automation so it does not prevent ProFit from shutting down
        /// since they are no longer owned by ProFit.
        /// </summary>
        void ShutDown();

        /// <summary>
        /// WPF takes an integer to determine the top-most window and Forms throws all topmost windows to the end of the list at some point.
        /// This will simply move the top-most window in the WPF window collection to the first item in the collection.
        /// </summary>
        void FocusOnTopMostWindow();

        /// <summary>
        /// Activates the top-level window in the WPF window collection so that it becomes the active window in ProFit.
        /// </summary>
        void ActivateTopWindow();

        /// <summary>
        /// Explicitly sets this top-level window as the parent of the specified visual, usually a dialog view content - until the
        /// standard dialog template is used. After switching to this new MVD dialog architecture, the WPF Window view is the parent,
        /// so there is no need for this anymore child content ownership.
        /// </summary>
        void SetAsParentOfVisual(Visual topLevelView);

        /// <summary>
        /// Distinguishes the application's top-level window from other implementations of this
        /// interface.
        /// </summary>
        bool IsTopLevelWindow { get; }

        CustomWindow Window { get; }

        /// <summary>
        /// The window currently active, which may differ from Window while a child dialog is open.
        /// </summary>
        CustomWindow ActiveWindow { get; }
    }
}
