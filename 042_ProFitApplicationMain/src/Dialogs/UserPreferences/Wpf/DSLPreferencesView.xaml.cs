namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenrovio.Shared.Controls.WPF;

/// <summary>
/// Interaction logic for DSLPreferencesView.xaml
/// </summary>
public partial class DSLPreferencesView
{
    /// <summary>
    /// Guards against re-entry while the error box is up, since opening it can move focus and raise
    /// this handler again.
    /// </summary>
    private bool _showingMessage;
    public DSLPreferencesView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Keys allowed through PreviewKeyDown; every other key is swallowed before it reaches the text
    /// box.
    /// </summary>
    private readonly List<Key> numbers = new List<Key>
    {
        Key.NumPad0,
        Key.NumPad1,
        Key.NumPad2,
        Key.NumPad3,
        Key.NumPad4,
        Key.NumPad5,
        Key.NumPad6,
        Key.NumPad7,
        Key.NumPad8,
        Key.NumPad9,
        Key.D0,
        Key.D1,
        Key.D2,
        Key.D3,
        Key.D4,
        Key.D5,
        Key.D6,
        Key.D7,
        Key.D8,
        Key.D9,
        Key.Back,
        Key.OemMinus,
        Key.Delete,
        Key.Space,
        Key.Left,
        Key.Right,
        Key.Tab

    };

    private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Only blocks the listed keys; pasted text is still checked by PreviewTextInput and the
        // focus-loss check.
        e.Handled = !numbers.Contains(e.Key);
    }

    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        var textBox = sender as System.Windows.Controls.TextBox;
        // Builds the text as it would read after this input replaces the current selection, so
        // typing over a selected digit is judged on the result.
        var consideringText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength) + e.Text;

        // Any text less than two digits long is technically "valid"; don't limit input to longer strings
        if (consideringText == "-" || string.IsNullOrWhiteSpace(consideringText))
        {
            return;
        }

        // Only a single '-' is allowed
        // Attempting to enter a second '-' will result in no change to the UI
        if (consideringText.Count(x => x == '-') > 1)
        {
            // Marking the input handled drops the keystroke, so the box keeps its previous text.
            e.Handled = true;
            return;
        }

        // No numerical value will be greater than two digits long
        if (consideringText.Count(char.IsDigit) > 2)
        {
            // Limits entries to two digits with an optional sign, for example "-15" is accepted
            // and "-150" is refused.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Keeps focus in a box whose text fails the conversion-entry check, so the user must correct
    /// it or leave through the OK or Cancel button.
    /// </summary>
    private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // allow losing focus to the cancel button without validation
        if (e.NewFocus == cancel_button)
        {
            return;
        }

        // allow losing focus to the OK button without validation
        if (e.NewFocus == close_button)
        {
            return;
        }

        if (_showingMessage)
        {
            return;
        }

        // An entry the facade accepts lets focus move on normally.
        if (DSLv5AccessUserPreferencesFacade.IsValidConversionEntry(((TextBox)sender).Text))
        {
            return;
        }

        // Set before showing the box so that focus changes caused by the message box skip
        // validation.
        _showingMessage = true;
        // show alert
        var msgBox = new SimpleCustomWpfMessageBox(
            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PFS_UI_ERRORMESSAGES_StandardErrorMessage),
            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PFS_UI_Shell_UserPreferencesDialog_OkCaption),
            MessageBoxButtons.OK, CustomMessageBoxIcon.Error, false, null);
        msgBox.Show();

        // don't let the next control in the tab order get focus
        e.Handled = true;
        _showingMessage = false;
    }
}
