/*
 * Code-behind for the override-code entry box. It focuses the box on load, screens keystrokes in
 * PreviewKeyDown, and reformats the text after every change into four groups of four characters
 * joined by hyphens. The change handler also sets the view model's IsValid to whether exactly 16
 * characters remain once hyphens are removed. It then refreshes the Begin command and clears
 * earlier Failed and Succeeded flags. DataContext is cast to SerialNumberOverrideViewModel without
 * a check.
 */
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.GlobalViews.SerialNumberOverride
{
    /// <summary>
    /// Interaction logic for SerialNumberOverrideView.xaml
    /// </summary>
    public partial class SerialNumberOverrideView : UserControl
    {
        public SerialNumberOverrideView()
        {
            InitializeComponent();

            Loaded += SerialNumberOverrideView_Loaded;
        }

        private void SerialNumberOverrideView_Loaded(object sender, RoutedEventArgs e)
        {
            CodeEntryTextBox.Focus();
        }

        private void CodeEntryTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // The caret is captured before the text is rewritten and is put back explicitly after
            // Text is reassigned.
            int carrotIndex = textBox.CaretIndex;
            string newText = textBox.Text.Replace("-", string.Empty);

            SerialNumberOverrideViewModel viewModel = (SerialNumberOverrideViewModel)this.DataContext;

            viewModel.IsValid = (newText.Length == 16);
            ((DelegateCommand)viewModel.BeginCommand).FireCanExecuteChanged();

            viewModel.Failed = false;
            viewModel.Succeeded = false;

            // Hyphens go in at 4, 9 and 14, each index counting the hyphens already inserted. For
            // example, ABCDEFGHIJ becomes ABCD-EFGHIJ and then ABCD-EFGH-IJ. Exactly four
            // characters give ABCD- with a trailing hyphen.
            if (newText.Length >= 4)
            {
                newText = newText.Insert(4, "-");
            }
            if (newText.Length >= 9)
            {
                newText = newText.Insert(9, "-");
            }
            if (newText.Length >= 14)
            {
                newText = newText.Insert(14, "-");
            }

            // If the caret now sits just before a hyphen, it is moved past it so typing continues
            // in the next group.
            if ((newText.Length > carrotIndex) && (newText[carrotIndex] == '-'))
            {
                carrotIndex++;
            }

            // 19 is 16 characters plus three hyphens; anything beyond that is cut.
            if (newText.Length > 19)
            {
                newText = newText.Remove(19);
            }

            textBox.Text = newText;
            textBox.CaretIndex = carrotIndex;
        }

        private void CodeEntryTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (e.Key >= Key.F1 && e.Key <= Key.F24)
            {
                /* Function keys pass through */
                return;
            }
            else if (e.Key == Key.Left && textBox.CaretIndex > 0)
            {
                // Left and Right move the caret one place and stop the key. At the start or end of
                // the text they fall through to the final branch and are swallowed.
                textBox.CaretIndex--;
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Right && textBox.CaretIndex < textBox.Text.Length)
            {
                textBox.CaretIndex++;
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Delete)
            {
                if (!string.IsNullOrEmpty(textBox.SelectedText))
                {
                    /* Any key will override a selection */
                    return;
                }
                else if ((textBox.Text.Length > textBox.CaretIndex) && (textBox.Text[textBox.CaretIndex] == '-'))
                {
                    /* Move the carrot */
                    textBox.CaretIndex++;
                    // Because Handled stays false, the default Delete then removes the character
                    // after the hyphen.
                    return;
                }
            }
            else if (e.Key == Key.Back)
            {
                if (textBox.CaretIndex == 0)
                {
                    return;
                }
                else if (!string.IsNullOrEmpty(textBox.SelectedText))
                {
                    /* Any key will override a selection */
                    return;
                }
                else if (textBox.Text[textBox.CaretIndex - 1] == '-')
                {
                    /* Move the carrot */
                    textBox.CaretIndex--;
                    // Likewise, the default Backspace then removes the character before the
                    // hyphen.
                    return;
                }
            }
            else
            {
                // Digits come from the number row or the keypad, but only count without Shift
                bool numbersFromKeyboard = (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9);

                // Letters pass whether or not Shift is held; only Shift blocks a digit.
                bool letters = e.Key >= Key.A && e.Key <= Key.Z;
                bool modifiersExist = ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) != 0);
                bool numbers = (numbersFromKeyboard && !modifiersExist);

                // Accepted characters pass unless the code is full. Every other key that reaches
                // this branch, such as Tab, Home, End or Space, is marked handled and blocked.
                if (numbers || letters)
                {
                    // Hyphens are ignored on both sides, so a selection made only of hyphens
                    // counts as empty.
                    if (
                            string.IsNullOrEmpty(textBox.SelectedText.Replace("-", string.Empty)) &&
                            textBox.Text.Replace("-", string.Empty).Length >= 16
                       )
                    {
                        /* The code is complete and nothing is selected to replace */
                        e.Handled = true;
                    }

                    return;
                }

                /* Ignore all other keystrokes */
                e.Handled = true;
            }
        }
    }
}
