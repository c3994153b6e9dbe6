/*
 * Code-behind for the connect tab. It filters key presses in its text box so only digits and
 * editing keys get through, and it stops toggle buttons from being unchecked by a click.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// Interaction logic for ConnectTabView.xaml
    /// </summary>
    public partial class ConnectTabView : UserControl
    {
        /// <summary>
        /// Top-row digits, numpad digits, Backspace, Delete, and the Left and Right arrows, filled
        /// in by the constructor.
        /// </summary>
        private List<Key> allowedKeys = new List<Key>();
        public ConnectTabView()
        {
            InitializeComponent();

            allowedKeys.Add(Key.D0);
            allowedKeys.Add(Key.D1);
            allowedKeys.Add(Key.D2);
            allowedKeys.Add(Key.D3);
            allowedKeys.Add(Key.D4);
            allowedKeys.Add(Key.D5);
            allowedKeys.Add(Key.D6);
            allowedKeys.Add(Key.D7);
            allowedKeys.Add(Key.D8);
            allowedKeys.Add(Key.D9);

            allowedKeys.Add(Key.NumPad0);
            allowedKeys.Add(Key.NumPad1);
            allowedKeys.Add(Key.NumPad2);
            allowedKeys.Add(Key.NumPad3);
            allowedKeys.Add(Key.NumPad4);
            allowedKeys.Add(Key.NumPad5);
            allowedKeys.Add(Key.NumPad6);
            allowedKeys.Add(Key.NumPad7);
            allowedKeys.Add(Key.NumPad8);
            allowedKeys.Add(Key.NumPad9);
            allowedKeys.Add(Key.Back);
            allowedKeys.Add(Key.Delete);
            allowedKeys.Add(Key.Left);
            allowedKeys.Add(Key.Right);
        }

        /// <summary>
        /// Any key not in the list is marked handled during the preview phase, so the text box
        /// never receives it.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (allowedKeys.Contains(e.Key))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Forcing IsChecked back to true means clicking an already checked toggle leaves it
        /// checked.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as ToggleButton).IsChecked = true;
        }
    }
}
