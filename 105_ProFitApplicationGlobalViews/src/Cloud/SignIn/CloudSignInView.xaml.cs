#region Using Directives

using System;
using System.Windows.Controls;
using PRINOZO.VirtualFitting.Features.Framework;

#endregion Using Directives

namespace ProFit.Application.GlobalViews.Cloud.SignIn
{
    /// <summary>
    /// This is the code behind for the CloudSignInView user control.
    /// </summary>
    public partial class CloudSignInView
    {
        #region Fields
        private bool _textChanging;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudSignInView" /> class.
        /// </summary>
        public CloudSignInView()
        {
            InitializeComponent();
            passwordBox.PasswordChanged += (sender, args) =>
            {
                CloudSignInViewModel viewModel = DataContext as CloudSignInViewModel;
                if (viewModel != null)
                {
                    // Only the length is passed on, so the password text never leaves the
                    // SecurePassword and no clear-text copy is made here.
                    viewModel.PasswordLength = passwordBox.SecurePassword.Length;
                }
            };
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// If the ViewModel has a temporary error message, then clear it when either text box gets focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void EmailOrPasswordBoxGotKeyboardFocusEventHandler(object sender, System.Windows.RoutedEventArgs eventArgs)
        {
            // Clear out any temporary error message
            CloudSignInViewModel viewModel = DataContext as CloudSignInViewModel;
            // Only temporary errors are cleared on focus. Persistent errors stay visible until the
            // view model replaces them.
            if(viewModel != null && viewModel.IsErrorMessageTemporary)
            {
                viewModel.ErrorMessage = string.Empty;
                viewModel.IsErrorMessageTemporary = false;
            }
        }

        private void TextChangedEventHandler(object sender, TextChangedEventArgs e)
        {
            // Setting Text below raises TextChanged again; this guard stops that nested call from
            // starting another strip-and-restore pass.
            if (_textChanging)
                return;
            
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                _textChanging = true;
                // Spaces are not allowed in the email address, so strip them out and keep the caret near where it was.
                int textCaretIndex = textBox.CaretIndex;
                // One Replace removes every space, so this loop normally runs once. The caret
                // moves back only one position per pass, not one per removed space: pasting "a b
                // c" with the caret at 5 leaves "abc" with the caret at 4, which the text box
                // clamps to 3.
                while (textBox.Text.Contains(" "))
                {
                    textBox.Text = textBox.Text.Replace(" ", string.Empty);
                    textCaretIndex -= 1;
                }

                // The index is kept from going below 0, since assigning a negative CaretIndex to a
                // TextBox throws.
                textBox.CaretIndex = Math.Max(textCaretIndex, 0);

                _textChanging = false;
            }
        }

        #endregion Private Methods
    }
}
