/*
 * Code-behind for the log-files window: its three button handlers pass each click to the
 * SetupLogFilesViewModel held in DataContext and do nothing when DataContext is null or of another
 * type, while two mouse handlers share one flag so a press can move the window unless IgnoreDrag
 * runs first.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Setup.Setup_Log_Files
{
    public partial class SetupLogFilesView
    {
        public SetupLogFilesView()
        {
            InitializeComponent();
            // The title is looked up from the installer translator at construction, so it follows
            // the language chosen at that time.
            this.MainTitle.Text = Translation.InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SetupLogFilesTitle);
        }

        /// <summary>
        /// IgnoreDrag clears this flag so the next Drag call skips DragMove; Drag then sets it
        /// back, so each IgnoreDrag blocks one press only.
        /// </summary>
        bool dragging = true;

        private void SaveToDesktop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var uiContext = this.DataContext as SetupLogFilesViewModel;
            if (uiContext != null)
            {
                uiContext.ExecuteSaveToDesktop();
            }
        }

        private void SendEmail_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var uiContext = this.DataContext as SetupLogFilesViewModel;
            if (uiContext != null)
            {
                uiContext.ExecuteSendEmail();
            }
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var uiContext = this.DataContext as SetupLogFilesViewModel;
            if (uiContext != null)
            {
                uiContext.ExecuteCancel();
            }
        }

        private void Drag(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dragging)
            {
                this.DragMove();
            }
            dragging = true;
        }
        private void IgnoreDrag(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dragging = false;
        }
    }
}
