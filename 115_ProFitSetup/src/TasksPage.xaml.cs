/*
 * Shows the task choices, bound to a TaskPageViewModel. Its custom-install link is hidden in
 * maintenance mode. Otherwise the link toggles the requirements view on the shared SetupViewModel
 * and swaps its own text.
 */
using Microsoft.Win32;
using ProFit.Framework.Components;
using ProFit.Setup.Translation;
using ProFit.Setup.ViewModel;
using ProFitStringEnums;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Setup
{
    /// <summary>
    /// Interaction logic for TasksPage.xaml
    /// </summary>
    public partial class TasksPage : Page
    {
        private SetupViewModel baseVM;

        public TasksPage(TaskPageViewModel taskPageViewModel, SetupViewModel setupVM, bool maintainancemode)
        {
            InitializeComponent();
            DataContext = taskPageViewModel;
            baseVM = setupVM;

            if (maintainancemode)
            {
                CustomInstall.Visibility = Visibility.Hidden;
            }
        }

        private void CustomInstall_Click(object sender, RoutedEventArgs e)
        {
            baseVM.ToggleShowRequirements();

            // viewingReq alternates on each click. Starting false, the first click shows the
            // instructions text and sets it true, and the next click restores the requirements
            // text and sets it false. This flag lives only in this page, separate from the view
            // model's state.
            if (viewingReq)
            {
                CustomInstall.Text = string.Format(CultureInfo.InvariantCulture, InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerViewRequirements));
                viewingReq = false;
                return;
            }

            CustomInstall.Text = string.Format(CultureInfo.InvariantCulture, InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerViewInstructions));
            viewingReq = true;
        }

        private bool viewingReq = false;
    }
}
