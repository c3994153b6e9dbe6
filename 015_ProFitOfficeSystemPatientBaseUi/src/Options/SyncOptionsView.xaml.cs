/*
 * Code-behind for the sync options view: links open in the system's default handler, and Enter in
 * a text box runs the view model's cloud connect command.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    public partial class SyncOptionsView : UserControl
    {
        public SyncOptionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UseShellExecute must be true for Process.Start to open a URL through the shell; the
        /// event is marked handled only when a URI was opened.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri != null && !string.IsNullOrEmpty(e.Uri.AbsoluteUri))
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                e.Handled = true;
            }
        }

        /// <summary>
        /// Trigger connection attempt when user presses Enter key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.Enter and Key.Return share one value in WPF, so either test matches the same
            // key.
            if (e.Key == Key.Enter || e.Key == Key.Return){ // Handle both Enter and Return
                if (sender is UIElement element)
                {
                    // Moving focus out of the box lets a binding that updates on lost focus push
                    // the typed text to the view model before the command runs; Focus then returns
                    // focus to the element.
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    element.Focus(); // Additional focus call if needed
                }

                if (DataContext is SyncOptionsViewModel viewModel)
                {
                    viewModel.ConnectToCloudCommand.Execute(null);
                }

                e.Handled = true;
            }
            
        }
    }
}
