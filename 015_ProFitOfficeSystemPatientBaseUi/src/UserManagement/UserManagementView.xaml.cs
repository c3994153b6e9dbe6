/*
 * Code-behind for the user management form: the password handlers copy each box's Password into
 * the view model in DataContext, the first-name box gets focus on load, and Enter key-downs in
 * text boxes are marked handled.
 */
using Zenrovio.Shared.Controls.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.OfficeSystem.PatientBase.Ui.UserManagement
{
    /// <summary>
    /// Interaction logic for UserManagementView.xaml
    /// </summary>
    public partial class UserManagementView : UserControl
    {
        public UserManagementView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as UserManagementViewModelBase;
            var passwordBox = sender as PasswordBox;
            // PasswordBox.Password cannot be bound, so it is pushed by hand; if DataContext is
            // another type, nothing is copied.
            if (passwordBox != null && viewModel != null)
            {
                viewModel.Password = passwordBox.Password;
            }
        }

        private void ConfirmPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as UserManagementViewModelBase;
            var passwordBox = sender as PasswordBox;
            if (passwordBox != null && viewModel != null)
            {
                viewModel.ConfirmPassword = passwordBox.Password;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Textbox_FirstName.Focus();
        }

        private void Textbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Marking the key handled stops the key-down from routing any further.
            if (e.Key == Key.Return || e.Key == Key.Enter)
                e.Handled = true;
        }
    }
}
