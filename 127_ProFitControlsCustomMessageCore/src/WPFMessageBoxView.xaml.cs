using Zenrovio.Shared.Controls.WPF;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Controls.CustomMessageCore
{
    /// <summary>
    /// Interaction logic for WPFMessageBoxView.xaml
    /// </summary>
    public partial class WPFMessageBoxView : UserControl, ICloseableDialog
    {
        /// <summary>
        /// This is a public field, not an event, and nothing shown here raises it.
        /// </summary>
        public EventHandler ButtonClicked;

        public WPFMessageBoxView()
        {
            InitializeComponent();
        }

        #region ICloseableDialog Members

        /// <summary>
        /// Function to show/launch the dialog.  Set this to be App specific 
        /// (i.e. UIPublisher would be set to Wpf.UIPublisher).
        /// </summary>
        public static Func<string, object, object> ShowWpfDialogFunction { get; set; }

        /// <summary>
        /// Function to call to close the window.
        /// </summary>
        public Action PerformClose { get; set; }

        /// <summary>
        /// Show the dialog (pass empty string for title for blank title)
        /// </summary>
        public void Show(string title, string name = null)
        {
            // Call the static wpf helper
            WPFMessageBoxView.Show(title, this, name);
        }

        public static object Show(string title, WPFMessageBoxViewModel dataContext, string name = null)
        {
            WPFMessageBoxView dialog = new WPFMessageBoxView();
            dialog.DataContext = dataContext;

            // Clicking a button fires CloseCommandExecuted, which calls PerformClose; that must
            // already be set by ShowWpfMessageBox, or by the host function.
            dataContext.CloseCommandExecuted += (s, e) =>
            {
                dialog.PerformClose();
            };

            WPFMessageBoxView.Show(title, dialog, name);

            // Returns null if the dialog closed without a button press.
            return dataContext.Result;
        }

        /// <summary>
        /// Show modal dialog using static wpf helper.
        /// </summary>
        /// <param name="title">the title of the dialog</param>
        public static void Show(string title, WPFMessageBoxView messageBoxView, string name = null)
        {
            try
            {
                // The finally block restores the cursor even if showing the dialog throws, and
                // even on the early return when the host function is used.
                ApplicationCursorManager.SetCursor(CursorType.Normal);
                // Hiding the override cursor makes the dialog display in the normal, 
                // user set size and position when in Edit Mode.
                Mouse.OverrideCursor = null;
                Mouse.UpdateCursor(); //  Force Cursor Update
                if (ShowWpfDialogFunction != null)
                {
                    ShowWpfDialogFunction(title, messageBoxView);
                    return;
                }

                // The owner is always null here, so the dialog is centered on the owner and shown
                // in the taskbar.
                ShowWpfMessageBox(title, null, messageBoxView, name);
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Normal);
            }
        }
        #endregion

        /// <summary>
        /// Show modal dialog using static wpf helper.
        /// </summary>
        /// <param name="title">the title of the dialog</param>
        /// <param name="topMostDialogOwner">the dialog owner of this WPF window</param>
        /// <param name="messageBoxView">an instance of <see cref="WPFMessageBoxView"/> view that would be shown inside the wpf window.</param>
        private static void ShowWpfMessageBox(string title, ITopMostDialogOwner topMostDialogOwner, WPFMessageBoxView messageBoxView, string name = null)
        {
            //create a window to contain our wpf message box
            var dialog = new TopMostDialog { Title = title, ShowSystemMenu = false, Content = messageBoxView, Uid = "MsgDialog_" + (name ?? title) };
            // When name is null the title is used for the Uid, so two boxes with the same title
            // and no name share one Uid.
            dialog.SetModal(true);

            // If we have an owner, set up the window to center on the screen, otherwise use the default behavior of relative the overall Bridgeport Window 
            if (topMostDialogOwner != null)
            {
                dialog.SetOwner(topMostDialogOwner);
                dialog.WindowStartupLocation = WindowStartupLocation.Manual;

                //we need to re center our dialog once it is fully created and has a size
                dialog.SourceInitialized += (sender, e) =>
                {
                    if ((sender as TopMostDialog)?.Owner != null)
                    {
                        WPFUtilities.CenterWindowOnElement((sender as TopMostDialog), (sender as TopMostDialog)?.Owner);
                    }
                };
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowInTaskbar = true;
            }

            // Enable external forced closing
            var closeableMessageBoxView = messageBoxView as ICloseableDialog;
            // This is always true for WPFMessageBoxView, but the cast keeps the wiring working for
            // any ICloseableDialog.
            if (closeableMessageBoxView != null)
                closeableMessageBoxView.PerformClose = () => dialog.ForceClose();

            //make dialog modal
            //show the dialog as a modal dialog
            dialog.ShowDialog();
        }
    }
}
