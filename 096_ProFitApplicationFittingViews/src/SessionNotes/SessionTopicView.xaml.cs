/*
 * Closes or toggles the topic description editor through the SessionTopicViewModel data context on
 * focus loss and on Enter or Escape.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.SessionNotes;

public partial class SessionTopicView : UserControl
{
    public SessionTopicView()
    {
        InitializeComponent();
    }

    private void TopicEditor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Moving focus to the text box or its save button keeps the editor open; anywhere else
        // hides it without saving the typed text.
        if (Keyboard.FocusedElement != TopicTextBox &&
            Keyboard.FocusedElement != TopicSaveButton &&
            DataContext is SessionTopicViewModel viewModel)
        {
            viewModel.IsDescriptionEditorVisible = false;
        }
    }

    private void TopicTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (DataContext is SessionTopicViewModel viewModel)
        {
            if (e.Key == Key.Enter)
            {
                viewModel.ToggleUpdateDescriptionVisibilityCommand.Execute(TopicTextBox);

                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // A null parameter makes the toggle handler only flip visibility, so Escape
                // discards the typed text.
                viewModel.ToggleUpdateDescriptionVisibilityCommand.Execute(null);

                e.Handled = true;
            }
        }
    }
}
