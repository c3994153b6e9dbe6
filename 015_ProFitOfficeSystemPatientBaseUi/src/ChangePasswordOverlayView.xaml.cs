using System.Windows;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for ChangePasswordOverlayView.xaml
    /// </summary>
    public partial class ChangePasswordOverlayView
    {
        public ChangePasswordOverlayView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// PasswordBox.Password cannot be bound, so each change hands the three passwords to the
        /// view model.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is ChangePasswordOverlayViewModel viewModel)
            {
                viewModel.CurrentPassword = currentPasswordControl.Password;
                viewModel.NewPassword = newPasswordControl.Password;
                viewModel.ConfirmPassword = confirmPasswordControl.Password;
            }
        }
    }
}
