using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using ProFit.OfficeSystem.PatientBase.Ui.Options;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for ConnectToCloudView.xaml
    /// </summary>
    public partial class ConnectToCloudView : UserControl
    {
        public ConnectToCloudView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the link through the shell so the default browser handles it; empty or missing
        /// URIs are ignored and left unhandled.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if ((e.Uri != null) && (!string.IsNullOrEmpty(e.Uri.AbsoluteUri)))
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter runs the same OK path as the button, but only if that command can execute, so a
        /// disabled OK stays inert from the keyboard.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter key pressed
            if ((e.Key == Key.Enter) || (e.Key == Key.Return))
            {
                // Marking the key handled stops Enter from also reaching other handlers such as a
                // default button.
                e.Handled = true;

                // The view is shared by two data context types; at most one of these casts
                // succeeds and the options view model is tried first.
                SyncOptionsViewModel optionsViewModel = DataContext as SyncOptionsViewModel;
                ConnectToCloudViewModel docViewModel = DataContext as ConnectToCloudViewModel;

                // OK button enabled only execute OK
                if ((optionsViewModel != null) && (optionsViewModel.ConnectToCloudCommand.CanExecute(null)))
                {
                    optionsViewModel.ConnectToCloudCommand.Execute(null);
                }
                else if ((docViewModel != null) && (docViewModel.OkCommand.CanExecute(null)))
                {
                    docViewModel.OkCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Marks the foreground of the website link back to the brand
        /// color when the mouse leaves it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Link_Website_MouseLeave(object sender, MouseEventArgs e)
        {
            Link_Website.Foreground = System.Windows.Application.Current.TryFindResource("brandAccentBrush") as Brush;
        }

        /// <summary>
        /// Marks the foreground of the website link to the default
        /// font color on mouse down.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Link_Website_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Switching to the default font colour on press gives the link pressed feedback;
            // release or leaving the link restores the brand colour.
            Link_Website.Foreground = System.Windows.Application.Current.TryFindResource("defaultFontBrush") as Brush;
        }

        /// <summary>
        /// Marks the foreground of the website link back to the brand
        /// color on mouse up and navigates to the website.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Link_Website_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Link_Website.Foreground = System.Windows.Application.Current.TryFindResource("brandAccentBrush") as Brush;

            // Navigation happens on release rather than press, using the configured address
            // through the shell.
            System.Diagnostics.Process.Start(new ProcessStartInfo(ConnectToCloudViewModel.WebAddress) { UseShellExecute = true });
        }
    }
}
