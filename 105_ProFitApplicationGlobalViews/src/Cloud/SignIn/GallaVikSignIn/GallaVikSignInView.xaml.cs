using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Cloud.SignIn.GallaVikSignIn
{
    /// <summary>
    /// Interaction logic for GallaVikSignInView.xaml
    /// </summary>
    public partial class GallaVikSignInView : UserControl
    {
        /// <summary>
        /// Plain view; all behaviour comes from the bound GallaVikSignInViewModel.
        /// </summary>
        public GallaVikSignInView()
        {
            InitializeComponent();
        }
    }
}
