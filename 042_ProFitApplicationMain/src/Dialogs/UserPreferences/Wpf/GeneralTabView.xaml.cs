/*
 * Code-behind for the general preferences tab that limits the lock-code text boxes to digit entry
 * and moves the caret through them. Keys are filtered before any text reaches a box. Once a box
 * holds non-blank text, focus jumps to the next box with its text selected, so four digit
 * keystrokes fill boxes one to four.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// Interaction logic for GeneralTabView.xaml
    /// </summary>
    public partial class GeneralTabView : UserControl
    {
        public GeneralTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Leaves the key unhandled only for top-row digits pressed without either Shift key,
        /// numeric-keypad digits, Delete and Backspace. Any other key is marked handled and never
        /// reaches the box, so Shift+2 is dropped.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (((e.Key >= Key.D0) && (e.Key <= Key.D9) && (!Keyboard.IsKeyDown(Key.RightShift)) && (!Keyboard.IsKeyDown(Key.LeftShift))) ||
                ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9)) || (e.Key == Key.Delete) || (e.Key == Key.Back))
                e.Handled = false;
            else
                e.Handled = true;
        }

        private void tbLockCode1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(tbLockCode1.Text))
            {
                tbLockCode2.Focus();
                tbLockCode2.SelectAll();
            }
        }

        private void tbLockCode2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(tbLockCode2.Text))
            {
                tbLockCode3.Focus();
                tbLockCode3.SelectAll();
            }
        }

        private void tbLockCode3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(tbLockCode3.Text))
            {
                tbLockCode4.Focus();
                tbLockCode4.SelectAll();
            }
        }

        private void tbLockCode_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
        /// <summary>
        /// Forces the clicked toggle back to checked, so a click can select it but can never clear
        /// it.
        /// </summary>
        private void ToggleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked = true;
        }
    }
}
