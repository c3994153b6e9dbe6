/*
 * Code-behind for the save-session view. It focuses the description box on load and selects the
 * default description text, so typing replaces it instead of appending.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Dialogs.SaveSession;

/// <summary>
/// Interaction logic for SaveSessionView.xaml
/// </summary>
public partial class SaveSessionView : UserControl
{
    public SaveSessionView()
    {
        InitializeComponent();
    }


    private void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
        DescriptionTextBox.Focus();
    }
    private void CustomMessageBox_GotFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox textBox && textBox.Text == UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.OpSaveSession_DefaultDescription))
        {
            textBox.SelectAll();

            e.Handled = true;
        }
    }

    /// <summary>
    /// A first click on an unfocused box that still shows the default text is swallowed and turned
    /// into a focus, so the caret placed by the click does not clear the select-all done on focus.
    /// </summary>
    private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
    {
        if (sender is TextBox textBox)
        { 
            if (textBox.Text == UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.OpSaveSession_DefaultDescription) && !textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                textBox.Focus();
            }
        }
    }
}
