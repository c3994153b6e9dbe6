/*
 * Code-behind for a user control whose constructor only loads its XAML markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Cloud.ResetPassword
{
    /// <summary>
    /// Interaction logic for CloudResetPasswordView.xaml
    /// </summary>
    public partial class CloudResetPasswordView : UserControl
    {
        public CloudResetPasswordView()
        {
            InitializeComponent();
        }
    }
}
