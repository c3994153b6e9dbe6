/*
 * Shows a modal message box for the installer whose text comes from a PromptData bound as
 * DataContext. Callers pick a button layout (OK, Yes/No, OK/Cancel or custom labels), call
 * ShowDialog, then read getAnswer. The answer is true only when Yes was clicked.
 */
using System.Windows;
using System.Windows.Input;
using ProFit.Setup.Translation;
using ProFitStringEnums;

namespace ProFit.Setup
{
    //PromptWindow used for our OK prompt policies.
    //If you don't want to have an OK prompt then do not open this window.
    public partial class PromptWindow : Window
    {
        /// <summary>
        /// Bound as DataContext so the window's Message binding shows the text.
        /// </summary>
        public class PromptData
        {
            private string _msg = null;
            public string Message { get { return _msg; } set { _msg = value; } }

            public PromptData(string message)
            {
                Message = message;
            }
        }

        public PromptWindow(string messageTxt)
        {
            InitializeComponent();
            // The one-argument form uses the translated "unable to install" heading as its title.
            MainTitle.Text = InstallerTranslator.GetString(ProFitInstallerStringKeys.Unable_To_Install);            

            DataContext = new PromptData(messageTxt);
        }

        public PromptWindow(string headerTxt, string messageTxt)
        {
            InitializeComponent();
            MainTitle.Text = headerTxt;            

            DataContext = new PromptData(messageTxt);
        }

        bool _dragging = true;
        private void Drag(object sender, MouseButtonEventArgs e)
        {
            if (_dragging)
            {
                DragMove();
            }
            // Reset after each click so an ignored drag only affects that click.
            _dragging = true;
        }
        private void IgnoreDrag(object sender, MouseButtonEventArgs e)
        {
            _dragging = false;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Stays false for OK, No or any other close, so getAnswer returns true only after Yes.
        /// </summary>
        private bool _answer = false;

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            _answer = true;
            Close();
        }
        private void No_Click(object sender, RoutedEventArgs e)
        {
            _answer = false;
            Close();
        }
        internal void SetYesNo()
        {
            OK.Visibility = Visibility.Collapsed;
            Yes.Visibility = Visibility.Visible;
            No.Visibility = Visibility.Visible;
        }
        internal void SetOKCancel()
        {
            // Reuses the Yes and No buttons with translated labels, so the confirming button still
            // sets the answer to true.
            OK.Visibility = Visibility.Collapsed;
            Yes.Visibility = Visibility.Visible;
            Yes.Content = ProFit.Setup.Translation.InstallerTranslator.GetString(ProFitInstallerStringKeys.Proprietary_141393);
            No.Visibility = Visibility.Visible;
            No.Content = ProFit.Setup.Translation.InstallerTranslator.GetString(ProFitInstallerStringKeys.Cancel);
        }
        internal void SetYesNoMessageButton(string yesMsg, string noMsg)
        {
            OK.Visibility = Visibility.Collapsed;
            Yes.Visibility = Visibility.Visible;
            Yes.Content = yesMsg;
            No.Visibility = Visibility.Visible;
            No.Content = noMsg;
        }
        /// <summary>
        /// Meaningful only after ShowDialog has returned.
        /// </summary>
        internal bool getAnswer()
        {
            return _answer;
        }
    }
}
