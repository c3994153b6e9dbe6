/*
 * Lets the user pick install options and a folder, bound to a FeatureViewModel. The folder field
 * is disabled while the install is being modified. ShowRequirements swaps the options for the
 * requirements text, and the browse button writes the chosen folder back to the view model.
 */
using Microsoft.Win32;
using ProFit.Setup.InstallProcess;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Setup
{
    /// <summary>
    /// Interaction logic for OptionsPage.xaml
    /// </summary>
    public partial class OptionsPage : Page
    {
        private readonly ViewModel.FeatureViewModel _fvm;

        private bool viewingReq;

        public OptionsPage(ViewModel.FeatureViewModel featureViewModel)
        {
            InitializeComponent();
            _fvm = featureViewModel;
            DataContext = featureViewModel;

            if (ProgramArgumentMode.Instance.UserIsModifyingTheInstall() == true)
            {
                var installLoc = this.FindName("InstallDir") as UIElement;
                installLoc.IsEnabled = false;
            }
        }

        public bool ShowRequirements
        {
            get
            {
                return viewingReq;
            }
            set
            {
                // The branch tests the old value before storing the new one. From false, any
                // assignment shows the requirements text; from true, any assignment brings the
                // options back.
                if (viewingReq)
                {
                    InstallOptions.Visibility = Visibility.Visible;
                    InstallDir.Visibility = Visibility.Visible;
                    SystemRequirementsText.Visibility = Visibility.Hidden;
                }
                else
                {
                    SystemRequirementsText.Visibility = Visibility.Visible;
                    InstallOptions.Visibility = Visibility.Hidden;
                    InstallDir.Visibility = Visibility.Hidden;
                }

                viewingReq = value;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFolderDialog fd = new OpenFolderDialog();

            // ShowDialog returns true only when a folder is confirmed, so a cancelled dialog
            // leaves InstallLocation unchanged.
            if (fd.ShowDialog() == true)
            {
                _fvm.InstallLocation = fd.FolderName;
            }
        }
    }
}
