/*
 * Code-behind that hands the three PasswordBox controls to the OK command as its parameter and, on
 * every edit, pushes two flags into the view model: whether any box is empty, and whether the new
 * and confirm passwords match. The passwords reach the view model only through that command
 * parameter, not through bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Cloud.ChangePassword
{
    public partial class CloudChangePasswordView
    {
        public CloudChangePasswordView()
        {
            InitializeComponent();

            // The order current, new, confirm matters, because the view model reads the passwords
            // by position.
            this.okButton.CommandParameter = new object[] { this.currentPasswordControl, this.newPasswordControl, this.confirmPasswordControl };

            this.currentPasswordControl.PasswordChanged += this.AnyPasswordControlChanged;
            this.newPasswordControl.PasswordChanged += this.AnyPasswordControlChanged;
            this.confirmPasswordControl.PasswordChanged += this.AnyPasswordControlChanged;
        }

        private void AnyPasswordControlChanged(object sender,
                                               RoutedEventArgs e)
        {
            // If the DataContext is not a CloudChangePasswordViewModel, the edit is ignored and
            // the flags keep their last values.
            var viewModel = this.DataContext as CloudChangePasswordViewModel;

            if (viewModel != null)
            {
                viewModel.IsAnyPasswordEmpty =
                    string.IsNullOrEmpty(this.currentPasswordControl.Password) ||
                    string.IsNullOrEmpty(this.newPasswordControl.Password) ||
                    string.IsNullOrEmpty(this.confirmPasswordControl.Password);

                // The comparison is case-sensitive, and two empty boxes count as matching.
                viewModel.NewAndConfirmPasswordsAreSame =
                    string.Equals(this.newPasswordControl.Password,
                                  this.confirmPasswordControl.Password,
                                  StringComparison.CurrentCulture);
            }
        }
    }
}
